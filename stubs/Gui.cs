// Stand-in for RimWorld's window stack and immediate-mode GUI, drawn headless; not the game. Each
// frame records its labels and buttons, and a host clicks a drawn button by its text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public enum GameFont { Small, Medium }

    public static class Text
    {
        public static GameFont Font { get; set; }
        public static TextAnchor Anchor { get; set; }
    }

    public static class Widgets
    {
        /// <summary>What the last frame drew, in order: labels as they are, buttons as "[text]".</summary>
        public static readonly List<string> Drawn = new List<string>();
        static string clickText;
        static int clickNth;

        /// <summary>The nth button drawn with this text in the next frame reports the click.</summary>
        public static void Click(string text, int nth = 1) { clickText = text; clickNth = nth; }

        /// <summary>Ends a frame: false when a click was pending and no drawn button took it.</summary>
        public static bool EndFrame()
        {
            var taken = clickText == null;
            clickText = null;
            return taken;
        }

        public static void Label(Rect rect, string label) => Drawn.Add(label);

        public static bool ButtonText(Rect rect, string label)
        {
            Drawn.Add("[" + label + "]");
            if (label != clickText || --clickNth > 0) return false;
            clickText = null;
            return true;
        }

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect) { }
        public static void EndScrollView() { }
        public static void DrawTextureFitted(Rect rect, Texture2D texture, float scale) { }
        public static void ThingIcon(Rect rect, Pawn thing) { }
        public static void DrawLineHorizontal(float x, float y, float length) { }
    }

    public abstract class Window
    {
        public bool forcePause, doCloseButton, doCloseX, absorbInputAroundWindow;
        public virtual Vector2 InitialSize => new Vector2(500f, 500f);
        public abstract void DoWindowContents(Rect inRect);
        public void Close() => Find.WindowStack.Windows.Remove(this);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();
        public void Add(Window window) => Windows.Add(window);

        /// <summary>Draws one frame of the top window; false when a pending click found no button.</summary>
        public bool DrawTop()
        {
            Widgets.Drawn.Clear();
            var window = Windows.LastOrDefault();
            if (window != null)
            {
                var size = window.InitialSize;
                window.DoWindowContents(new Rect(0f, 0f, size.x, size.y));
                if (window.doCloseButton && Widgets.ButtonText(new Rect(), "Close")) window.Close();
            }
            return Widgets.EndFrame();
        }
    }

    public class Dialog_Confirm : Window
    {
        readonly string title;
        readonly Action confirmedAct;

        public Dialog_Confirm(string title, Action confirmedAct)
        {
            this.title = title;
            this.confirmedAct = confirmedAct;
            doCloseButton = true;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(inRect, title);
            if (!Widgets.ButtonText(inRect, "Confirm")) return;
            Close();
            confirmedAct();
        }
    }
}
