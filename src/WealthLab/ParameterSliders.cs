using System;
using System.Windows.Forms;

namespace WealthLab
{
    /// <summary>A label with the parameter's name and value over a track bar of its steps.</summary>
    public class ParameterSlider : Control
    {
        private readonly Label _label = new Label();

        public ParameterSlider(StrategyParameter parameter)
        {
            Parameter = parameter;
            Height = 60;
            Dock = DockStyle.Top;
            _label.Dock = DockStyle.Top;
            // Positions 0 to Steps-1 map to Start + position * Step; one step gives a fixed
            // slider.
            Track = new TrackBar { Dock = DockStyle.Top, Maximum = parameter.Steps - 1, TickStyle = TickStyle.None };
            // Set before the handler is attached, so the parameter keeps its value until the
            // slider moves. Start 10, Step 2 and Value 15 give 2.5, which Math.Round takes to
            // position 2.
            Track.Value = Math.Max(0, Math.Min(Track.Maximum, (int)Math.Round((parameter.Value - parameter.Start) / parameter.Step)));
            Track.ValueChanged += delegate
            {
                // Moving the slider snaps the value onto the Start + n * Step grid.
                Parameter.Value = Parameter.Start + Track.Value * Parameter.Step;
                ShowValue();
            };
            Controls.Add(Track);
            // Added after the track so that, both docked to the top, the label sits above it.
            Controls.Add(_label);
            ShowValue();
        }

        public StrategyParameter Parameter { get; private set; }
        public TrackBar Track { get; private set; }

        private void ShowValue()
        {
            _label.Text = Parameter.Name + ": " + Parameter.Value;
        }
    }

    /// <summary>One slider per parameter of the script; raises SliderValueChanged with the moved slider as sender.</summary>
    public class ParameterSlidersContainer : Control
    {
        public event EventHandler SliderValueChanged;

        public WealthScript WealthScript
        {
            set
            {
                // Dispose takes the control out of Controls, so the loop ends.
                while (Controls.Count > 0)
                    Controls[0].Dispose();
                if (value != null)
                    for (int i = value.Parameters.Count - 1; i >= 0; i--)
                    {
                        ParameterSlider slider = new ParameterSlider(value.Parameters[i]);
                        // The sender is the slider, not its TrackBar.
                        slider.Track.ValueChanged += (sender, e) => { if (SliderValueChanged != null) SliderValueChanged(slider, e); };
                        Controls.Add(slider);
                    }
            }
        }
    }
}
