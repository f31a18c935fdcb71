/*
 * Serves as the base for the app's tests. Each test runs the app in a fresh temporary folder with
 * the files and culture it chooses, while everything the app prints is captured in memory. Tests
 * send it typed commands and then read objects, marks, layer parts, sprites, PNG pixels or counts
 * of printed text. Dispose shuts the app down and restores Console.Out. Console.Out is shared by
 * the whole process, so tests run one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the app as the README's start does, in its own data folder, drives it with the
/// start's typed commands and quits it at the end.
/// </summary>
public abstract class Scene : IDisposable {
    /// <summary>
    /// A new Guid per instance keeps each test's files apart.
    /// </summary>
    protected readonly string data = Path.Combine(Path.GetTempPath(), "avatar-test-" + Guid.NewGuid());
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected Layers layers;

    /// <summary>Starts the app with the OS culture given (its region decides GDPR) and the files given.</summary>
    protected void Start(string culture = "", params string[] files) {
        Directory.CreateDirectory(data);
        // files holds name, content pairs, so ("a.txt", "x") writes a.txt holding x.
        for (int i = 0; i < files.Length; i += 2) {
            File.WriteAllText(Path.Combine(data, files[i]), files[i + 1]);
        }
        // The default "" gives the invariant culture.
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        Console.SetOut(output);
        Program.Build(data);
        layers = Object("Layers").GetComponent<Layers>();
    }

    protected void Do(params string[] commands) {
        foreach (string command in commands) {
            Program.Execute(command);
        }
    }

    protected string Output => output.ToString();

    protected int Count(string printed) {
        // Splitting on the text yields one piece more than its occurrences: "ab ab" split on "ab"
        // gives 3 pieces, so 2.
        return Output.Split(printed).Length - 1;
    }

    protected GameObject Object(string name) {
        return Program.Find(name, false);
    }

    protected bool Shown(string name) {
        try {
            return Program.Find(name, true);
        } catch (ArgumentException) {
            // An ArgumentException from Find counts as not shown.
            return false;
        }
    }

    protected bool Marked(string cell, string mark) {
        return Object(cell).transform.Find(mark).gameObject.activeSelf;
    }

    protected int[] Parts(string title) {
        return layers.layersDictionary[title].GetCurrentParts();
    }

    protected string Sprite(string title, int image = 0) {
        return layers.layersDictionary[title].GetImages().ElementAt(image).sprite.name;
    }

    protected Color[] Png(string file) {
        Texture2D tex = new Texture2D(2, 2);
        // LoadImage resizes the 2x2 texture to the PNG's own size.
        tex.LoadImage(File.ReadAllBytes(Path.Combine(data, file)));
        return tex.GetPixels();
    }

    public void Dispose() {
        Engine.Quit();
        Console.SetOut(console);
        // The culture goes back to invariant, not to the one before Start.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.Delete(data, true);
    }
}
