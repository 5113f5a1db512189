/*
 * Tests reading, merging, saving and rejecting action-map layouts through the static Profile. Each
 * test loads the default layout from an in-memory string and then reads a user layout written into
 * its own temporary folder. It checks the result through Profile.Instance, so tests share that
 * static state. Bindings flattens a profile into "actionmap/action" keys mapped to their rebind
 * inputs, so whole layouts compare as dictionaries.
 */
using System.Xml;
using AlvoTro.Errors;
using AlvoTro.SCXML;
using Xunit;

namespace GarviNex.Tests.Library;

/// <summary>
/// Classes in the "Profile" collection share Profile's static state, and xUnit never runs tests of
/// one collection at the same time.
/// </summary>
[Collection("Profile")]
public class ProfileTests : IDisposable
{
    /// <summary>
    /// Three bindings across two maps; the user layout overrides only v_pitch, so the merge test
    /// can tell a user binding, a merged default action and a merged default map apart.
    /// </summary>
    const string DefaultLayout = """
        <ActionMaps version="1" profileName="default">
          <actionmap name="spaceship_movement">
            <action name="v_pitch"><rebind input="js1_y"/></action>
            <action name="v_yaw"><rebind input="js1_x"/></action>
          </actionmap>
          <actionmap name="spaceship_weapons">
            <action name="v_attack1"><rebind input="kb1_space"/></action>
          </actionmap>
        </ActionMaps>
        """;

    /// <summary>
    /// The Product attribute holds a name, two spaces and a braced GUID; the tests expect it read
    /// back as Product "T.16000M" and a separate HardwareId.
    /// </summary>
    const string UserLayout = """
        <ActionMaps version="1" profileName="my layout">
          <CustomisationUIHeader label="my layout" description="test">
            <devices><keyboard instance="1"/><joystick instance="1"/></devices>
          </CustomisationUIHeader>
          <options type="joystick" instance="1" Product="T.16000M  {B10A044F-0000-0000-0000-504944564944}"/>
          <actionmap name="spaceship_movement">
            <action name="v_pitch"><rebind input="js1_rotx"/></action>
          </actionmap>
        </ActionMaps>
        """;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
    /// removes with its contents.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("garvinex-lib-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    string WriteFile(string name, string text)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    static void ReadDefault() => Profile.ReadDefault(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(DefaultLayout)));

    /// <summary>
    /// ToDictionary throws on a repeated key, so a layout with the same action twice in one map
    /// fails here.
    /// </summary>
    static Dictionary<string, List<string>> Bindings(Profile profile) =>
        profile.GetActionMaps().SelectMany(am => am.Actions.Select(ac => (key: am.Name + "/" + ac.Name, ac)))
            .ToDictionary(x => x.key, x => x.ac.Rebinds.Select(r => r.Input).ToList());

    [Fact]
    public void Read_MergesDefaultsIntoUserLayout()
    {
        ReadDefault();
        Profile.Read(WriteFile("user.xml", UserLayout));

        var bindings = Bindings(Profile.Instance);
        Assert.Equal("my layout", Profile.Instance.ProfileName);
        Assert.Equal(["js1_rotx"], bindings["spaceship_movement/v_pitch"]); // the user's binding wins
        Assert.Equal(["js1_x"], bindings["spaceship_movement/v_yaw"]);      // default action merged in
        Assert.Equal(["kb1_space"], bindings["spaceship_weapons/v_attack1"]); // default map merged in
        var joystick = Profile.Instance.GetDeviceInstances().Single(d => d.Type == "joystick");
        Assert.Equal(("1", "T.16000M", new Guid("B10A044F-0000-0000-0000-504944564944")), (joystick.Instance, joystick.Product, joystick.HardwareId));
    }

    [Fact]
    public void SetRebindAndSave_WritesRebindOptionsAndName()
    {
        ReadDefault();
        Profile.Read(WriteFile("user.xml", UserLayout));
        Profile profile = Profile.Instance;
        string saved = Path.Combine(dir, "saved.xml");
        // Saving goes to the temporary file instead of any default location.
        profile.SetWritePath(saved);

        var held = Rebind.Construct("js1_button3");
        held.ActivationMode = "hold";
        // With false, the test below expects the new rebind added after kb1_space, not replacing
        // it.
        profile.SetRebind("spaceship_weapons", "v_attack1", held, false);
        profile.SaveProfileXml("renamed", profile.GetDeviceInstances(),
            profile.GetActionMaps().ToDictionary(am => am.Name, am => am.Actions));

        // Reading the saved file replaces Profile.Instance, so the checks below prove the name,
        // both rebinds, the activation mode and the joystick's product and ID survive a save and
        // reload.
        Profile.Read(saved);
        Assert.Equal("renamed", Profile.Instance.ProfileName);
        Assert.Equal(["kb1_space", "js1_button3"], Bindings(Profile.Instance)["spaceship_weapons/v_attack1"]);
        Assert.Equal("hold", Profile.Instance.GetActionMaps().SelectMany(am => am.Actions).First(ac => ac.Name == "v_attack1").Rebinds[1].ActivationMode);
        var joystick = Profile.Instance.GetDeviceInstances().Single(d => d.Type == "joystick");
        Assert.Equal(("1", "T.16000M", new Guid("B10A044F-0000-0000-0000-504944564944")), (joystick.Instance, joystick.Product, joystick.HardwareId));
    }

    [Fact]
    public void Read_RejectsPathThatIsNotXml()
    {
        // The content is a valid layout, so only the .txt extension causes the rejection.
        Assert.Throws<FileLoadException>(() => Profile.Read(WriteFile("user.txt", UserLayout)));
    }

    [Fact]
    public void Read_RejectsMissingFile()
    {
        Assert.Throws<FileNotFoundException>(() => Profile.Read(Path.Combine(dir, "missing.xml")));
    }

    [Fact]
    public void Read_RejectsMalformedLayout()
    {
        // A root other than ActionMaps and an ActionMaps with no action maps both count as invalid
        // layouts, while truncated XML surfaces as the parser's own XmlException.
        Assert.Throws<InvalidStarCitizenLayout>(() => Profile.Read(WriteFile("other.xml", "<Controls><actionmap name=\"a\"/></Controls>")));
        Assert.Throws<InvalidStarCitizenLayout>(() => Profile.Read(WriteFile("empty.xml", "<ActionMaps/>")));
        Assert.Throws<XmlException>(() => Profile.Read(WriteFile("broken.xml", "<ActionMaps><actionmap")));
    }
}
