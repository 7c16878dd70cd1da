namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// The names of the template groups. The importer keeps each template's group by its name (the
    /// name of its folder), so no group is known by a number and the callers use the stored name.
    /// </summary>
    internal class TemplateGroupManager
    {
        public string GetNameById(int groupId)
        {
            return null;
        }
    }
}
