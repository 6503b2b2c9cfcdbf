/*
 * Tests single scene components: objects are made with Own on a reset engine, the engine is run
 * for fractions of a second, and headings are read as the y Euler angle. CountDown, camera capture
 * and the last test run inside the camera view from ZombieTests.CameraView, where Commands.Look
 * prints an object's position, heading and state as text. Moving parts are checked within ranges
 * or a one-decimal tolerance because their positions depend on how much engine time has run.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class ScenePartsTests
{
    static T Own<T>(Vector3 position = default) where T : Component
    {
        // The object takes the type's name, such as "Billboard", and sits at position, the origin
        // by default.
        GameObject o = new GameObject(typeof(T).Name);
        o.transform.position = position;
        return o.AddComponent<T>();
    }

    static float Heading(Component c)
    {
        // Only the y rotation is compared, in degrees from 0 up to 360.
        return c.transform.rotation.eulerAngles.y;
    }

    [Theory]
    [InlineData(10, "9:04")]
    [InlineData(61, "1:00:04")]
    public void CountDownShowsTheTimeLeftOfARunningMission(int minutes, string left)
    {
        GameController game = ZombieTests.CameraView();
        game.Mm.loadedMission.TimeLimitMinutes = minutes;
        game.Mm.StartMission();
        // Moving the start back 55.5 s leaves 544.5 s of 10 minutes, shown as 9:04; with 61
        // minutes 3604.5 s remain and hours appear, as 1:00:04.
        game.Mm.startTime = game.Mm.startTime.AddSeconds(-55.5);
        Engine.Run(0.1f);
        Text text = GameObject.Find("CountDown").GetComponent<Text>();
        Assert.Equal(left, text.text);
        game.Mm.EndMission(false);
        Engine.Run(1);
        // Ending the mission clears the text.
        Assert.Equal(string.Empty, text.text);
    }

    [Fact]
    public void MainCameraFollowsTheOrientationAndKeyCWritesAPng()
    {
        ZombieTests.CameraView();
        Camera camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        CameraCapture capture = camera.GetComponent<CameraCapture>();
        capture.filenamePath = "/Resources/equipment/TestCapture.png";
        // The capture file goes under Application.dataPath and is deleted in finally even if an
        // assertion fails.
        string file = Application.dataPath + capture.filenamePath;
        try
        {
            Engine.Run(0.1f);
            Assert.Equal(60, camera.fieldOfView);
            Assert.False(File.Exists(file));
            Engine.DeviceOrientation = DeviceOrientation.LandscapeRight;
            // Key C is sent while in LandscapeRight; the file must exist a tenth of a second
            // later.
            Commands.Run("key C");
            Engine.Run(0.1f);
            Assert.Equal(18, camera.fieldOfView);
            byte[] png = File.ReadAllBytes(file);
            // Compares three bytes of the written file, the first two and the one at offset 19.
            Assert.Equal((137, 80, 64), (png[0], png[1], png[19]));
            Engine.DeviceOrientation = DeviceOrientation.FaceUp;
            Engine.Run(0.1f);
            Assert.Equal(26, camera.fieldOfView);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void CompassAndDeviceOrientationFollowTheHeading()
    {
        Engine.Reset();
        CompasRotate compass = Own<CompasRotate>();
        DroidOrientation droid = Own<DroidOrientation>();
        Engine.CompassHeading = 10;
        Engine.Run(1);
        // Running enables the compass and all three sensors.
        Assert.True(Input.compass.enabled && new[] { Sensor.Type.RotationVector, Sensor.Type.MagneticField, Sensor.Type.Accelerometer }.All(Sensor.IsActive));
        Assert.Equal(0, Heading(compass), 1);
        // After one second DroidOrientation already reads the heading of 10 while the compass
        // still reads 0; two more seconds at 90 bring the compass to 90.
        Assert.Equal(10, Heading(droid), 1);
        Engine.CompassHeading = 90;
        Engine.Run(2);
        Assert.Equal(90, Heading(compass), 1);
        compass.SetEnabled(false);
        Engine.Run(1);
        // Disabling the compass resets its rotation to identity.
        Assert.Equal(Quaternion.identity, compass.transform.rotation);
    }

    [Fact]
    public void BillboardsTurnToTheCameraWithTheirCorrection()
    {
        Engine.Reset();
        // The camera at x 10 lies along +x from both billboards at the origin, so facing it is
        // heading 90, and a correction of 10 about y gives 100.
        Own<Camera>(new Vector3(10, 0, 0));
        Billboard first = Own<Billboard>(), second = Own<Billboard>();
        second.correct = new Vector3(0, 10, 0);
        Engine.Run(0.1f);
        Assert.Equal(90, Heading(first), 1);
        Assert.Equal(100, Heading(second), 1);
    }

    [Fact]
    public void BlurShaderSetsTheImageShader()
    {
        Engine.Reset();
        Image image = Own<BlurShader>().gameObject.AddComponent<Image>();
        Engine.Run(0.1f);
        // The image's material takes the shader named by this string once the component has run.
        Assert.Equal("Hidden/NewImageEffectShader", image.material.shader.name);
    }

    [Fact]
    public void RocketAndRemoteBombSpawnTheirExplosion()
    {
        Engine.Reset();
        // An AudioSource object high above serves as the explosion prefab, so counting
        // AudioSources later counts the spawned explosions.
        GameObject explosion = Own<AudioSource>(new Vector3(0, 100, 0)).gameObject;
        // The collider 5 units along z is in line with hit, starting at the origin, while miss
        // starts at x 9 beside it.
        Own<BoxCollider>(new Vector3(0, 0, 5));
        rocket hit = Own<rocket>(), miss = Own<rocket>(new Vector3(9, 0, 0));
        foreach (rocket r in new[] { hit, miss })
        {
            r.gameObject.AddComponent<Rigidbody>();
            r.gameObject.AddComponent<BoxCollider>();
            r.explosion = explosion;
            // A waitTime of 1 removes a rocket that hits nothing: miss still exists at 0.8 s and
            // is gone at 1.1 s.
            r.waitTime = 1;
        }
        remotebomb bomb = Own<remotebomb>(new Vector3(9, 9, 9));
        bomb.explosion = explosion.transform;
        bomb.detonate();
        Engine.Run(0.2f);
        // After 0.2 s hit is between 2 and 2.5 along z, a speed of 10 to 12.5 units per second.
        Assert.InRange(hit.transform.position.z, 2, 2.5f);
        Engine.Run(0.6f);
        // By 0.8 s hit has struck the collider and both it and the detonated bomb are destroyed;
        // their explosions sit near the collider and at the bomb's position.
        Assert.True(hit == null && miss != null && bomb == null);
        AudioSource[] explosions = Object.FindObjectsOfType<AudioSource>();
        Assert.InRange(explosions[1].transform.position.z, 3, 5);
        Assert.Equal(new Vector3(9, 9, 9), explosions[2].transform.position);
        Engine.Run(0.3f);
        Assert.True(miss == null);
        // The missed rocket spawns nothing: the three AudioSources are the prefab and two
        // explosions.
        Assert.Equal(3, Object.FindObjectsOfType<AudioSource>().Length);
    }

    [Fact]
    public void FoodSpinsFasterAfterItsHitAndACivilianDiesOnHit()
    {
        Engine.Reset();
        FoodController food = Own<FoodController>();
        Animator anim = Own<Animator>();
        // A single non-looping death clip with a forward average speed lets the civilian's hit be
        // seen as movement along z, ending at z 1.
        anim.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip { name = "Zombie_Death_Back_Mid_1", averageSpeed = Vector3.forward, isLooping = false });
        CivilianController civilian = anim.gameObject.AddComponent<CivilianController>();
        Engine.Run(0.2f);
        // Before any hit neither object moves.
        Assert.Equal((0, 0), (Heading(food), anim.transform.position.z));
        food.Hit();
        civilian.Hit();
        Engine.Run(0.2f);
        Assert.Equal(22.5f, Heading(food), 1);
        Engine.Run(0.2f);
        // The spin speeds up: 22.5 degrees after 0.2 s, then 95 after 0.4 s, roughly 112 and then
        // 362 degrees per second.
        Assert.Equal(95, Heading(food), 1);
        Engine.Run(0.8f);
        Assert.Equal(1, anim.transform.position.z, 2);
    }

    [Fact]
    public void TheStartsScenePartsRunOnTheirScreens()
    {
        GameController game = ZombieTests.CameraView();
        Commands.Run("compass 90");
        Engine.Run(1);
        // ItemHolder follows the compass command to heading 90, while the Compass object stays
        // inactive on this screen.
        Assert.Equal("ItemHolder: position (0.00, 0.00, 0.00) heading 90.0 active", Commands.Look("ItemHolder"));
        Assert.EndsWith("inactive", Commands.Look("Compass"));
        // Each drag turns the view before the tap fires; the first shot is expected to hit Food,
        // which then turns 2 to 3 degrees in 0.1 s.
        Commands.Run("drag CameraButton -150");
        Commands.Run("tap CameraButton");
        Transform food = GameObject.Find("Food").transform;
        Engine.Run(0.2f);
        float heading = Heading(food);
        Engine.Run(0.1f);
        Assert.InRange(Heading(food) - heading, 2, 3);
        Commands.Run("drag CameraButton -600");
        Commands.Run("tap CameraButton");
        // Detonating through Commands removes RemoteBomb, leaves an explosion at (3.46, 0, -2) and
        // makes the civilian play its death clip.
        Commands.Run("RemoteBomb detonate");
        Engine.Run(1);
        Assert.EndsWith("active clip Zombie_Death_Back_Mid_1", Commands.Look("Civilian"));
        Assert.Equal("RemoteBomb: gone", Commands.Look("RemoteBomb"));
        Assert.StartsWith("Explosion(Clone): position (3.46, 0.00, -2.00)", Commands.Look("Explosion(Clone)"));
        Assert.Equal("Hidden/NewImageEffectShader", GameObject.Find("Blur").GetComponent<Image>().material.shader.name);
        // The rocket faces heading 180 and is gone three seconds later.
        Assert.EndsWith("heading 180.0 active", Commands.Look("Rocket"));
        Engine.Run(3);
        Assert.Equal("Rocket: gone", Commands.Look("Rocket"));
        game.GotoScreen("Map");
        Engine.Run(2);
        // On Map the compass becomes active and turns to the heading of 90 set earlier.
        Assert.Equal(90, Heading(GameObject.Find("Compass").transform), 1);
    }
}
