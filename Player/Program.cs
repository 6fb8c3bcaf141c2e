// The start: plays the Unity engine's own part for the game. It boots the engine stand-in, registers
// the scenes that WorldSettings names and builds them in code (Scenes.cs), then reads typed commands,
// one a line, from standard input and prints what they cause.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>Bodies that touch another object: OnCollisionStay is sent to them every frame.</summary>
    private static readonly List<(GameObject target, GameObject other)> Contacts = new List<(GameObject, GameObject)>();

    private static bool _rewardsWatched;

    public static int Main(string[] args)
    {
        string prefsFile = "prefs.json";
        string resources = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--resources" && i + 1 < args.Length)
            {
                resources = args[++i];
            }
            else if (args[i] == "--serve" && i + 1 < args.Length)
            {
                // The in-house ad and level server stand-in on this machine; the game's hosts are
                // reached through it as a proxy.
                InHouseAdServer server = InHouseAdServer.Start(args[++i]);
                Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
                Console.WriteLine("Serving " + args[i] + " at " + server.ProxyUrl);
            }
            else if (args[i] == "--remote-config" && i + 1 < args.Length)
            {
                Firebase.RemoteConfig.FirebaseRemoteConfig.RemoteConfigFile = args[++i];
            }
            else
                prefsFile = args[i];
        }

        Start(resources ?? FindResources(), prefsFile);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }

        Engine.Quit();
        return 0;
    }

    /// <summary>
    /// Boots the engine and loads the first scene, as a player build starts with build index 0.
    /// </summary>
    public static void Start(string resourcesRoot, string prefsFile)
    {
        Engine.Boot(resourcesRoot, prefsFile, RuntimePlatform.Android);
        Contacts.Clear();
        SceneManager.activeSceneChanged += (previous, next) => Console.WriteLine("Scene: " + next.name);
        if (!_rewardsWatched)
        {
            _rewardsWatched = true;
            AdvertManager.Instance.OnRewardedInterstitialCompleted += (sender, rewarded) =>
                Console.WriteLine("Rewarded ad completed for " + ((sender as Object)?.name ?? sender?.ToString() ?? "nobody"));
        }

        Scenes.Register();
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    private static string FindResources()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (directory != null && !Directory.Exists(Path.Combine(directory.FullName, "Assets", "Resources")))
        {
            directory = directory.Parent;
        }

        return directory == null ? Path.Combine("Assets", "Resources") : Path.Combine(directory.FullName, "Assets", "Resources");
    }

    public static void Run(string line)
    {
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;

        Console.WriteLine("> " + line.Trim());
        try
        {
            Execute(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
        }
        catch (Exception exception)
        {
            Console.WriteLine("Error: " + exception.GetType().Name + ": " + exception.Message);
        }
    }

    private static void Execute(string command, string[] words)
    {
        switch (command)
        {
            case "wait":
                Wait(Number(words[0]));
                return;
            case "show":
                Show();
                return;
            case "quit":
                Engine.Quit();
                Environment.Exit(0);
                return;
        }

        // A name may hold spaces; the numbers are the last words, and two names are split by '|'.
        if (command == "tap" || command == "press" || command == "release" || command == "inspect")
        {
            GameObject target = Named(string.Join(" ", words));
            if (target == null)
                return;
            if (command == "tap" && !Engine.Click(target))
                Console.WriteLine("Nothing to click on " + target.name);
            else if (command == "press")
                Engine.PointerDown(target);
            else if (command == "release")
                Engine.PointerUp(target);
            else if (command == "inspect")
                Inspect(target);
            if (command != "inspect")
                Step();
            return;
        }

        if (command == "drag" || command == "push")
        {
            int count = command == "drag" ? 1 : 2;
            GameObject target = Named(string.Join(" ", words.Take(words.Length - count)));
            if (target == null)
                return;
            if (command == "drag")
            {
                Engine.Drag(target, Number(words[words.Length - 1]));
            }
            else if (target.GetComponent<Rigidbody>() is Rigidbody body)
            {
                body.velocity = new Vector3(Number(words[words.Length - 2]), Number(words[words.Length - 1]), 0f);
            }
            else
            {
                Console.WriteLine("No body on " + target.name);
            }

            Step();
            return;
        }

        if (command == "trigger" || command == "collide" || command == "separate")
        {
            string[] names = words.Contains("|") ? string.Join(" ", words).Split('|') : words;
            if (names.Length != 2)
            {
                Console.WriteLine("Usage: " + command + " NAME | OTHER");
                return;
            }

            GameObject target = Named(names[0].Trim()), other = Named(names[1].Trim());
            if (target == null || other == null)
                return;
            if (command == "trigger")
            {
                // Both objects of a trigger contact get the message, as in the engine.
                Engine.Trigger(target, other);
                Engine.Trigger(other, target);
            }
            else if (command == "collide")
            {
                Contacts.Add((target, other));
            }
            else
            {
                Contacts.RemoveAll(contact => contact.target == target && contact.other == other);
                Engine.Separate(target, other);
            }

            Step();
            return;
        }

        Console.WriteLine("Unknown command: " + command);
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static GameObject Named(string name)
    {
        // A shown object of that name goes before a hidden one (pooled popups share names).
        GameObject target = Engine.SceneObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy && Visible(go)) ?? Engine.Find(name);
        if (target == null)
            Console.WriteLine("No object named " + name);
        return target;
    }

    /// <summary>
    /// Runs frames for the given simulated time.
    /// </summary>
    public static void Wait(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
        for (int i = 0; i < frames; i++)
        {
            Step();
        }
    }

    /// <summary>
    /// One frame, sending the stay message of every held contact first.
    /// </summary>
    private static void Step()
    {
        Contacts.RemoveAll(contact => contact.target == null || contact.other == null);
        foreach (var contact in Contacts.ToArray())
        {
            Engine.Collide(contact.target, contact.other);
        }

        Engine.Frame();
    }

    private static void Show()
    {
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name + ", time scale " + Time.timeScale);
        foreach (GameObject go in Engine.SceneObjects.ToArray())
        {
            if (!go.activeInHierarchy || !Visible(go))
                continue;
            foreach (var screen in go.GetComponents<VelraVel.Common.Runtime.Gui.BaseScreen>())
                Console.WriteLine("  screen " + go.name);
            string text = go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>()?.text;
            if (!string.IsNullOrEmpty(text))
                Console.WriteLine("  " + go.name + ": " + text.Replace("\n", " / "));
        }

        Console.WriteLine(Status.Line());
    }

    /// <summary>
    /// An object under a canvas group faded out to zero is not on screen.
    /// </summary>
    private static bool Visible(GameObject go)
    {
        foreach (var group in go.GetComponentsInParent<CanvasGroup>(true))
        {
            if (group.alpha <= 0f)
                return false;
        }

        return true;
    }

    private static void Inspect(GameObject go)
    {
        Transform t = go.transform;
        Console.WriteLine("  " + go.name + (go.activeInHierarchy ? " (active)" : " (inactive)") + " position " + t.position +
                          " rotation " + t.eulerAngles + " scale " + t.localScale);
        var graphic = go.GetComponent<UnityEngine.UI.Graphic>();
        if (graphic != null)
            Console.WriteLine("  colour " + graphic.color + " texture offset " + graphic.materialForRendering.mainTextureOffset);
        if (t is RectTransform rect)
            Console.WriteLine("  anchors " + rect.anchorMin + " " + rect.anchorMax + " size " + rect.rect.width.ToString("0.##", CultureInfo.InvariantCulture) +
                              "x" + rect.rect.height.ToString("0.##", CultureInfo.InvariantCulture));
        var image = go.GetComponent<UnityEngine.UI.Image>();
        if (image != null)
            Console.WriteLine("  fill " + image.fillAmount.ToString(CultureInfo.InvariantCulture));
        var body = go.GetComponent<Rigidbody>();
        if (body != null)
            Console.WriteLine("  velocity " + body.velocity + " angular velocity " + body.angularVelocity);
        var rawImage = go.GetComponent<UnityEngine.UI.RawImage>();
        if (rawImage != null && rawImage.texture != null)
            Console.WriteLine("  texture " + rawImage.texture.name + " " + rawImage.texture.width + "x" + rawImage.texture.height);
        if (t.childCount > 0)
            Console.WriteLine("  children " + string.Join(", ", Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name)));
        var particles = go.GetComponent<ParticleSystem>();
        if (particles != null)
            Console.WriteLine("  emission " + (particles.emission.enabled ? "on" : "off") + " rate " + particles.emission.rate.constant.ToString("0.##", CultureInfo.InvariantCulture));
        foreach (var value in AkSoundEngine.RtpcValues.Where(pair => pair.Key.EndsWith(" on " + go.name)))
            Console.WriteLine("  sound " + value.Key + " = " + value.Value.ToString("0", CultureInfo.InvariantCulture));
        var animator = go.GetComponent<Animator>();
        if (animator != null)
            Console.WriteLine("  animator " + Status.Describe(animator));
        var renderer = go.GetComponent<Renderer>();
        if (renderer != null && renderer.sharedMaterial != null)
            Console.WriteLine("  material " + Status.Describe(renderer.sharedMaterial));
    }
}
