/*
 * Holds the settings for one transfer connection as plain mutable properties: the
 * DistributionMethod, host and port, credentials and identity key file, app and client tokens,
 * resource identifiers, base directory, web base URL and a CopydoneIndicationMode.
 */
namespace CALLATIA.DataTransfer;

public sealed class ConnectionParams : IConnectionParams
{
	public DistributionMethod Proto { get; set; }
	public string? Host { get; set; }
	public int Port { get; set; }
	public string? Username { get; set; }
	public string? Password { get; set; }
	public string? IdentityKeyFilename { get; set; }
	public string? IdentityKeyPassphrase { get; set; }

	public string? AppIdentity { get; set; }
	public string? AppSecret { get; set; }

	public string? AppToken { get; set; }
	public string? ClientToken { get; set; }

	public string? ResourceID { get; set; }
	public string? ResourceOwner { get; set; }

	public string? DistributionBaseDir { get; set; }
	public string? WebBaseUrl { get; set; }

	public CopydoneIndicationMode CopydoneIndicator { get; set; }
}
