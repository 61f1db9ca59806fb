using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

public class DownloadTests : GameTest
{
	int m_sLoadEnds;

	void Count() { m_sLoadEnds++; }

	[Fact]
	public void LoadPutsTheRouteInPlaceAndRaisesLoadEndOnce()
	{
		Launch();
		Data.route_version_up_list.Add("2");
		AdditionalResourceLoader.Instance.LoadEnd += Count;
		AdditionalResourceLoader.Instance.Load("2", false);
		AdditionalResourceLoader.Instance.Load("2", false);
		Game.Settle();

		string chapters = Application.persistentDataPath + "/routes/2/chapters/";
		Assert.True(File.Exists(chapters + "1/en/scenario_1.txt"));
		Assert.True(File.Exists(chapters + "2/en/scenario_1.txt"));
		Assert.True(File.Exists(Application.persistentDataPath + "/resource/texture/adventure/background/bg_street.jpg"));
		Assert.False(File.Exists(Application.persistentDataPath + "/routes/2.zip"));
		Assert.Equal(1, m_sLoadEnds);
		Assert.DoesNotContain("2", Data.route_version_up_list);
		Assert.Equal(1f, AdditionalResourceLoader.Instance.Progress);
	}

	[Fact]
	public void BrokenZipLeavesNoHalfWrittenTree()
	{
		string broken = Path.Combine(AppContext.BaseDirectory, "server", "cdn", "routes", "9.zip");
		using (var ms = new MemoryStream())
		{
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			{
				foreach (string name in new[] { "routes/9/chapters/1/en/scenario_1.txt", "routes/9/chapters/1/en/scenario_2.txt" })
				{
					using (var w = new StreamWriter(zip.CreateEntry(name).Open())) { w.Write(new string('x', 4000)); }
				}
			}
			// The second entry's deflate data starts with a reserved block type, so reading it fails
			// after the first entry has been written out.
			byte[] bytes = ms.ToArray();
			int second = 4;
			while (!(bytes[second] == 'P' && bytes[second + 1] == 'K' && bytes[second + 2] == 3 && bytes[second + 3] == 4)) { second++; }
			bytes[second + 30 + bytes[second + 26] + bytes[second + 28]] = 0xFF;
			File.WriteAllBytes(broken, bytes);
		}
		try
		{
			Launch();
			GameDataManager.RouteList["2"]["script"].str = "routes/9.zip";
			Data.route_version_up_list.Add("2");
			AdditionalResourceLoader.Instance.LoadEnd += Count;
			AdditionalResourceLoader.Instance.Load("2", false);
			Game.Settle();

			Assert.False(Directory.Exists(Application.persistentDataPath + "/routes/9"));
			Assert.Equal(0, m_sLoadEnds);
			Assert.Contains("2", Data.route_version_up_list);
		}
		finally
		{
			File.Delete(broken);
		}
	}
}
