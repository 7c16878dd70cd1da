namespace DocumentsCorePackServerConfig.UploadFileSvc
{
    /// <summary>
    /// The config tool's name of the client of the UploadFile web service (MOSSUpload).
    /// </summary>
    public class UploadFile : ALVORIA.CrmDataProvider.SharePointUploadFile
    {
    }
}
