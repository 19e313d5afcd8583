using System;
using System.Windows.Forms;

namespace WealthLab
{
    public class ParameterSlider : Control
    {
        public StrategyParameter Parameter { get; set; }
    }

    public class ParameterSlidersContainer : Control
    {
        public event EventHandler SliderValueChanged;
        public WealthScript WealthScript { get; set; }
    }
}
