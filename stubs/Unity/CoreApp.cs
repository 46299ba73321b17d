// Stand-in for the Unity engine's Application, Screen, Resources and IMGUI calls (UnityEngine); not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static void OpenURL(string url)
        {
            System.Console.Out.WriteLine("OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, active or not, scene object or asset.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o.Destroyed).ToArray();
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
    }

    public static class GUILayout
    {
        public static readonly List<(string Text, bool Enabled)> Drawn = new();
        internal static readonly List<string> Clicks = new();

        /// <summary>The next Button call with this text reports a click, if GUI.enabled is then true; either way the click is used up.</summary>
        public static void QueueClick(string text) => Clicks.Add(text);

        public static bool Button(string text)
        {
            Drawn.Add((text, GUI.enabled));
            // A click on a greyed-out button is used up and does nothing.
            return Clicks.Remove(text) && GUI.enabled;
        }
    }
}
