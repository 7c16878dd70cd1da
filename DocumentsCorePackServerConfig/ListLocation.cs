namespace DocumentsCorePackServerConfig
{
    /// <summary>
    /// A SharePoint document library, and the folder in it, where an entity's documents go.
    /// </summary>
    public class ListLocation
    {
        public ListLocation(string site, string folder, string list, string listId, string listInternalName)
        {
            this.Site = site;
            this.Folder = folder;
            this.List = list;
            this.ListId = listId;
            this.ListInternalName = listInternalName;
        }

        public string Site { get; set; }
        public string Folder { get; set; }
        public string List { get; set; }
        public string ListId { get; set; }
        public string ListInternalName { get; set; }
    }
}
