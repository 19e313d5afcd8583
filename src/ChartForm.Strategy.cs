using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public partial class ChartForm
    {
        public Strategy Strategy { get; set; }
        public WealthScript WealthScript { get { return null; } }
        public bool ParametersNeedSave { get; set; }
        public IPerformanceVisualizer SelectedVisualizer { get { return null; } }
        public Optimization Optimization { get { return null; } }
        public bool HasEditor { get { return false; } }
        public string EditorCode { get { return ""; } }
        public bool SliderValueChanging { get; set; }
        public void PositionSizeChanged(string symbol) { }
        public void PushDragDropIndicatorsCode() { }
        public void SaveStrategyAs() { }
        public bool SaveStrategy() { return false; }
        public void EditUndo() { }
        public void EditCut() { }
        public void EditCopy() { }
        public void EditPaste() { }
        public void SelectAll() { }
        public void EditDelete() { }
        public void EditFind() { }
        public void EditFindReplace() { }
        public void RefreshOptimizerViews() { }
        public void Print() { }
    }
}
