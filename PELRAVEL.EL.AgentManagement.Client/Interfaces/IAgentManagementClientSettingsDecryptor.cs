/*
 * Decrypts settings values; the handler applies it to certificate data and password.
 */
namespace PELRAVEL.EL.AgentManagement.Client.Interfaces;

public interface IAgentManagementClientSettingsDecryptor
{
    public string Decrypt(string encryptedText);
}
