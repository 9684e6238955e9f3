/*
 * Checks the static Application state: numbered program titles and their change event, clamped
 * status bar progress, the quit events, and the per-user and common data folders built from
 * ProgramPackageSymbol and ProgramSymbol. It also checks UserProtectedBox, which keeps login rows
 * for one user name in a file of the package folder and reads them back. Both test classes sit in
 * one collection with parallel runs off, because handlers, symbols and the XDG_CONFIG_HOME
 * variable set here stay in force for the rest of the run.
 */
using System.Text;
using Xunit;

namespace CydaRio.Tests;

/// <summary>These tests share Application's static state and the ApplicationData folder.</summary>
[CollectionDefinition("Application", DisableParallelization = true)]
public class ApplicationCollection;

[Collection("Application")]
public class ApplicationTests
{
    [Fact]
    public void TitleChangesFireOnceAndGrowTheArray()
    {
        int fired = 0;
        // The handler is never removed, so it keeps counting in later tests; setting the same text
        // twice fires it only once.
        Application.OnProgramTitleChanged += (_, _) => fired++;
        Application.ProgramTitle_set(3, "Main");
        Application.ProgramTitle_set(3, "Main");
        Assert.Equal(1, fired);
        // Setting slot 3 makes the array at least 4 long, with >= because earlier tests may have
        // grown it already; setting slot 5 then gives exactly 6, with slot 4 left null.
        Assert.True(Application.ProgramTitle_Count >= 4);
        Application.ProgramTitle_set(5, "Second");
        Assert.Equal(2, fired);
        Assert.Equal(6, Application.ProgramTitle_Count);
        Assert.Equal("Main", Application.ProgramTitle_get(3));
        Assert.Null(Application.ProgramTitle_get(4));
    }

    [Fact]
    public void StatusBarMessagesAreClampedAndQuitEventsRaised()
    {
        var got = new List<Application.StatusBar.Info>();
        Application.StatusBar.OnStatusBarMessage += got.Add;
        Application.StatusBar.Send("loading", 150);
        Application.StatusBar.Send("half", 50);
        Application.StatusBar.Send("bad", -7);
        Application.StatusBar.Clear();
        // Progress above 100 becomes 100, a negative value becomes -1, and Clear sends an empty
        // text with -1.
        Assert.Equal([("loading", 100), ("half", 50), ("bad", -1), ("", -1)], got.Select(i => (i.sInfo, i.ProgressPercent)));

        var raised = new List<string>();
        Application.BeforeQuitEvent += (s, _) => raised.Add("before " + s);
        Application.OnQuitEvent += (s, _) => raised.Add("quit " + s);
        Application.OnBeforeQuit("me", EventArgs.Empty);
        Application.OnQuit("me", EventArgs.Empty);
        Assert.Equal(["before me", "quit me"], raised);
    }

    [Fact]
    public void DataFoldersNeedTheSymbolsAndAreCreated()
    {
        // Points the per-user folder at a fresh temporary directory, so folders from earlier runs
        // are not found.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        Application.ProgramPackageSymbol = null;
        Application.ProgramSymbol = null;
        Assert.Equal("ProgramPackageSymbol is not set!", Assert.Throws<ApplicationException>(() => Application.UserDirName()).Message);
        Application.ProgramPackageSymbol = "Pkg";
        Assert.Equal("ProgramSymbol is not set!", Assert.Throws<ApplicationException>(() => Application.CommonDirName()).Message);

        // With true the path stops at the package folder, and without it the ProgramSymbol folder
        // is added; both calls create their folder.
        var package = Application.UserDirName(true);
        Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), package);
        Assert.EndsWith("Pkg", package);
        Assert.True(Directory.Exists(package));

        Application.ProgramSymbol = "Prog";
        var user = Application.UserDirName();
        Assert.EndsWith("Prog", user);
        Assert.True(Directory.Exists(user));
        var common = Application.CommonDirName();
        Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), common);
        Assert.True(Directory.Exists(common));
        // The common folder lies outside the temporary directory, so it is removed here.
        Directory.Delete(common);
    }
}

[Collection("Application")]
public class UserProtectedBoxTests
{
    public UserProtectedBoxTests()
    {
        // xUnit builds a new instance for each test, so every test starts with its own empty
        // config folder and no box file.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        Application.ProgramPackageSymbol = "Box";
    }

    [Fact]
    public void SaveThenLoadRoundTripsAndReplaces()
    {
        var box = new UserProtectedBox("DOMAIN\\user");
        box.Save(new UserProtectedBox.Row("SAP") { Login = "u1", Password = "p1" });
        box.Save(new UserProtectedBox.Row("DB") { Login = "u2", Password = "p2" });
        // Saving SAP again replaces its row, so three saves leave two rows, and Save returns the
        // whole list.
        var all = box.Save(new UserProtectedBox.Row("SAP") { Login = "u3", Password = "p3" });

        Assert.Equal(2, all.Count);
        var row = box.Load("SAP");
        Assert.Equal(("u3", "p3"), (row.Login, row.Password));
        Assert.Equal("u2", box.Load("DB").Login);
        Assert.Null(box.Load("None"));

        // The rows sit in the only file of the package folder, which shows neither the login nor
        // the type name, and a box made for another user name cannot read them.
        var file = Directory.GetFiles(Application.UserDirName(true)).Single();
        Assert.DoesNotContain("u3", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
        Assert.DoesNotContain("UserProtectedBox", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
        Assert.ThrowsAny<Exception>(() => new UserProtectedBox("OTHER\\user").Load("SAP"));
    }

    [Fact]
    public void WellKnownSymbolsAreLoadedAndSavedApartFromTheRest()
    {
        // ListOfSymbolsAndNames is static, so it is cleared before the two well-known symbols are
        // added.
        UserProtectedBox.ListOfSymbolsAndNames.Clear();
        UserProtectedBox.ListOfSymbolsAndNames.Add(new("SAP", "SAP login"));
        UserProtectedBox.ListOfSymbolsAndNames.Add(new("MAIL", "Mail login"));
        var box = new UserProtectedBox("user");
        box.Save(new UserProtectedBox.Row("SAP") { Login = "old" });
        box.Save(new UserProtectedBox.Row("MAIL") { Login = "mail" });
        box.Save(new UserProtectedBox.Row("OWN") { Login = "own" });

        Assert.Equal(["SAP", "MAIL"], box.LoadAllWellKnown().Select(r => r.Symbol));

        // SaveAllWellKnown rewrites all well-known rows: MAIL, absent from the new list, is
        // removed, while the unlisted OWN is kept.
        box.SaveAllWellKnown([new UserProtectedBox.Row("SAP") { Login = "new" }]);
        Assert.Equal("new", box.Load("SAP").Login);
        Assert.Equal("own", box.Load("OWN").Login);
        Assert.Null(box.Load("MAIL"));
    }
}
