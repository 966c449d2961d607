/// <summary>
/// What a DownloadRequest's response is read as.
/// </summary>
public enum EDownloadAssetType
{
	TEXT,
}
