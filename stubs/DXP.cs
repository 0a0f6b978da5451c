// Stand-in for Altium Designer's DXP SDK: only the members the plug-in calls, written from its calls.
// Altium Designer is not here; this lets the plug-in's code run on a schematic built in code.
using System;
using System.Collections.Generic;
using EDP;

namespace DXP
{
    /// <summary>A point in Altium coordinates (10 000 units a mil).</summary>
    public class Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Point(Point point)
            : this(point.X, point.Y)
        {
        }
    }

    public class CoordRect
    {
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }

        public Point Location1 => new(Left, Bottom);
        public Point Location2 => new(Right, Top);

        public CoordRect(int left, int bottom, int right, int top)
        {
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
            Bottom = Math.Min(bottom, top);
            Top = Math.Max(bottom, top);
        }

        public CoordRect(CoordRect rect)
            : this(rect.Left, rect.Bottom, rect.Right, rect.Top)
        {
        }
    }

    public interface IServerDocument
    {
    }

    public interface IServerDocumentView
    {
    }

    public interface INotification
    {
        string GetNotificationType();
    }

    public interface IClient
    {
        void StartServer(string serverName);
        object GetServerModuleByName(string serverName);
    }

    public interface IDXPDocument
    {
        string DM_DocumentKind();
        string DM_FullPath();
    }

    public interface IDXPWorkSpace
    {
        IProject DM_FocusedProject();
        IDXPDocument DM_FocusedDocument();
    }

    public static class GlobalVars
    {
        public static IClient Client { get; set; }
        public static IDXPWorkSpace DXPWorkSpace { get; set; }
    }

    public delegate void CommandProc(IServerDocumentView argView, ref string argParameters);

    public class CommandLauncher
    {
        private readonly Dictionary<string, CommandProc> commands = new(StringComparer.OrdinalIgnoreCase);

        public void RegisterCommand(string name, CommandProc proc, object data)
        {
            commands[name] = proc;
        }

        /// <summary>The host runs a registered command; false when no command has that name.</summary>
        public bool LaunchCommand(string name, IServerDocumentView view, string parameters)
        {
            if (!commands.TryGetValue(name, out CommandProc proc))
            {
                return false;
            }
            proc(view, ref parameters);
            return true;
        }
    }

    public abstract class ServerModule
    {
        public CommandLauncher CommandLauncher { get; } = new();

        protected ServerModule(IClient client, string name)
        {
        }

        /// <summary>The host starts the module: its commands get registered.</summary>
        public void Start()
        {
            InitializeCommands();
        }

        /// <summary>The host hands a notification to the module.</summary>
        public void ReceiveNotification(INotification notification)
        {
            ReceiveNotificationImpl(notification);
        }

        protected abstract void InitializeCommands();

        protected abstract void ReceiveNotificationImpl(INotification notification);

        protected abstract IServerDocument NewDocumentInstance(string kind, string fileName);
    }

    public static class Utils
    {
        /// <summary>Reads Name from "Name=Value|Name=Value" (names in any case); value is left as it is when absent.</summary>
        public static void GetParamterValue(string parameters, string name, ref string value)
        {
            foreach (string pair in (parameters ?? string.Empty).Split('|'))
            {
                int equal = pair.IndexOf('=');
                if (equal > 0 && pair.Substring(0, equal).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Substring(equal + 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Here the message goes to the console and the caption is ignored, whereas Altium Designer
        /// shows it in a dialog.
        /// </summary>
        public static void ShowInfo(string message, string caption)
        {
            Console.WriteLine(message);
        }

        public static void ShowError(string message, string caption)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// The progress calls do nothing in this stub, whereas Altium Designer shows a progress
        /// bar.
        /// </summary>
        public static void PercentInit(string caption, int total)
        {
        }

        public static void PercentUpdate()
        {
        }

        public static void PercentFinish()
        {
        }
    }
}
