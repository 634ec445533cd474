using System.IO;
using Newtonsoft.Json;
using WelmeTor.Integration.Unity;
using WelmeTor.Integration.Unity.CommandLine;
using Xunit;
using Project = WelmeTor.Format.WelmeTor;
using Settings = WelmeTor.Integration.Unity.Settings;

public class OptionsTests
{
    [Fact]
    public void TheAppsArgumentsAreParsedQuotesStrippedAndARelativeFolderIsInTheLibrary()
    {
        var options = Options.ParseNew(new[]
        {
            "Viewer.exe", "--welmetor-folder-name='site'", "--welmetor-server-address=\"10.1.2.3\"", "--welmetor-multi-user",
            "--welmetor-user-name=Ann=Lee", "--welmetor-language=cn", "--other=1"
        });
        Assert.Equal(Path.Combine(Project.LibraryDirectoryInfo.FullName, "site"), options.FolderName);
        Assert.Equal("10.1.2.3", options.ServerAddress);
        Assert.True(options.MultiUser);
        Assert.False(options.Internet);
        Assert.Equal("Ann=Lee", options.UserName);
        Assert.Equal("cn", options.Language);

        Assert.Equal("/data/site", Options.ParseNew(new[] { "--welmetor-folder-name=/data/site" }).FolderName);
        Assert.Null(Options.ParseNew(new[] { "--welmetor-multi-user" }));
    }

    [Fact]
    public void SettingsFindTheProjectsCompanyLogoAmongItsCustomizations()
    {
        var project = Path.Combine(Path.GetTempPath(), "welmetor-settings-" + Path.GetRandomFileName());
        var customization = Directory.CreateDirectory(Path.Combine(project, "settings", "customization")).FullName;
        File.WriteAllText(Path.Combine(customization, "company_logo.txt"), "not an image");
        Assert.Null(Settings.GetCompanyLogo(project));
        File.WriteAllText(Path.Combine(customization, "company_logo.PNG"), "png");
        Assert.Equal(Path.Combine(customization, "company_logo.PNG"), Settings.GetCompanyLogo(project));
    }

    [Fact]
    public void AFulcrumBackendReadFromAJsonObjectKeepsItsIdsAndExtensions()
    {
        var data = new BackendData();
        data.ReadFromJson(JsonConvert.DeserializeObject<WelmeTor.Json.JsonObject>("{\"Backend\":\"Fulcrum\",\"Fulcrum\":{\"ProjectID\":\"12\",\"ItemID\":\"7\"," +
            "\"CorrespondenceID\":\"9\",\"ParentID\":\"3\",\"RootParentID\":\"1\",\"Extensions\":{\"Url\":\"files/tower.welmetor\",\"FileRefId\":\"f1\"}}}"));
        Assert.Equal(new[] { "9", "3", "1" }, new[] { data.FulcrumCorrespondenceID, data.FulcrumParentID, data.FulcrumRootParentID });
        Assert.Equal("f1", (string)data.Extensions["FileRefId"]);
        Assert.Equal("files/tower.welmetor", data.FulcrumData.Url);
    }
}
