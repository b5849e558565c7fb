namespace TransferService
{
    /// <summary>
    /// Returns application version name if any.
    /// </summary>
    public interface IAppVersionProvider
    {
        /// <summary>
        /// Gets application version.
        /// </summary>
        /// <returns></returns>
        public string GetVersionName();
    }
}
