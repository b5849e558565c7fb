namespace TransferService.Os.Windows.Wrappers
{
    /// <summary>
    /// One result of a WMI query.
    /// </summary>
    public interface IManagementObject
    {
        string GetPropertyValueAsString(string propertyName);
    }
}
