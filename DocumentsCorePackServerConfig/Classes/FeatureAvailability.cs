namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// Options of the form that no part of the product offers (entity CSV export, saving on the
    /// user's desktop): they stay hidden.
    /// </summary>
    public static class FeatureAvailability
    {
        public static bool IsSupported()
        {
            return false;
        }
    }
}
