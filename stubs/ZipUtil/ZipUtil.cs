// Stand-in for the ZipUtil plug-in: hands on to System.IO.Compression.
using System.IO.Compression;

public static class ZipUtil
{
	public static void Unzip(string zipFilePath, string location)
	{
		ZipFile.ExtractToDirectory(zipFilePath, location, true);
	}
}
