using System;
using System.Collections.Generic;
using System.Drawing;

namespace WealthLab
{
    /// <summary>A window that lists the items of a kind is told when one comes, changes or goes.</summary>
    public interface IItemTracker<T>
    {
        void ItemAdded(T item);
        void ItemChanged(T item);
        void ItemRemoved(T item);
    }

    /// <summary>Told by a streaming provider how its connection stands.</summary>
    public interface IConnectionStatus
    {
        void Connect();
        void Connect(bool reconnect);
        void Disconnect();
        void StatusUpdate(ConnStatus status, int statusCode, string message);
    }

    /// <summary>Where status and debug messages go.</summary>
    public interface INotifier
    {
        void PrintStatus(string message);
        void PrintDebug(string message);
    }

    public interface IWealthScriptProvider
    {
        WealthScript WealthScript { get; }
        bool ParametersNeedSave { get; set; }
        Strategy Strategy { get; }
        bool SaveStrategy();
    }

    public interface IPerformanceVisualizer
    {
        bool SupportClipboardCopy { get; }
        bool SupportsPrint { get; }
    }

    /// <summary>A window that saves its state in a workspace file and comes back from it.</summary>
    public interface IWorkspace
    {
        int SaveWorkspaceItems(List<string> items);
        void LoadWorkspaceItems(List<string> items, int version);
    }

    public enum AutoTradingMode { Manual, Auto }

    /// <summary>A menu item that a plug-in adds before a named item of a main menu.</summary>
    public abstract class DynamicMenuItem
    {
        public abstract string MainMenuItemText { get; }
        public abstract string SubMenuItemText { get; }
        public abstract string Text { get; }
        public abstract EventHandler OnClick { get; }
        public virtual Image ItemImage { get { return null; } }
    }

    /// <summary>Holds the action to take when the obfuscator's tamper check finds the program altered.</summary>
    public class TamperDetection
    {
        public TamperDetection(Action onTampered)
        {
            OnTampered = onTampered;
        }

        public Action OnTampered { get; private set; }
    }
}
