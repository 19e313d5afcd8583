/*
 * Finds the concrete classes in the program folder that derive from IndicatorHelper and shows each
 * one by the FriendlyName of a throwaway instance. On double-click it creates a fresh instance of
 * the selected type and plots it on MyMainForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Fidelity.Components;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The indicators of the program folder; double-clicking one plots it on the active chart.</summary>
    public class IndicatorsForm : ListForm
    {
        private readonly AssemblyLoader _loader = new AssemblyLoader();
        private readonly List<Type> _types;

        public IndicatorsForm()
            : base("IndicatorsForm", "Indicators", "Indicator")
        {
            Name = "IndicatorsForm";
            Instance = this;
            _loader.BaseClass = "IndicatorHelper";
            _loader.Path = MainModule.ProgramFolder;
            // Kept as a list in row order, so a selected row's index picks out its type.
            _types = _loader.Types.ToList();
            List.Columns[0].Width = 200;
            // Each type needs a public parameterless constructor, because CreateInstance goes
            // through Activator.
            SetRows(_types.Select(t => new[] { ((IndicatorHelper)_loader.CreateInstance(t)).FriendlyName }));
            List.DoubleClick += List_DoubleClick;
        }

        public static IndicatorsForm Instance { get; private set; }

        private void List_DoubleClick(object sender, EventArgs e)
        {
            if (List.SelectedIndices.Count > 0 && MyMainForm != null)
                MyMainForm.PlotIndicator((IndicatorHelper)_loader.CreateInstance(_types[List.SelectedIndices[0]]));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
