namespace DalbeDor
{
    /// <summary>
    /// The products whose language folder is set in the registry (HKLM\Software\QuaroRio\&lt;product name&gt;, LanguageDir)
    /// </summary>
    public enum RegistryLanguageProductId
    {
        NotConfigured,
        TSPrintClient,
        TSPrintServer,
        TSScanClient,
        TSScanServer,
        TSWebCamClient,
        TSWebCamServer
    }
}
