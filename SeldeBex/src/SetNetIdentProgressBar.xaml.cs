using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SeldeBex
{
    /// <summary>
    /// Interaction logic for SetNetIdentProgressBar.xaml
    /// </summary>
    public partial class SetNetIdentProgressBar : Window
    {
        public static readonly DependencyProperty IsProcessFinishedProperty =
            DependencyProperty.Register("IsProcessFinished", typeof(bool), typeof(SetNetIdentProgressBar), new UIPropertyMetadata(false));

        public bool IsProcessFinished
        {
            set { this.SetValue(IsProcessFinishedProperty, value); }
            get { return (bool)this.GetValue(IsProcessFinishedProperty); }
        }

        private delegate void AddDelegate();

        private DispatcherTimer _timer;

        TimeSpan TENTH_SECOND = TimeSpan.FromSeconds(0.1);

        private string addressToPing;

        public SetNetIdentProgressBar(String addrToPing)
        {
            addressToPing = addrToPing;
            InitializeComponent();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1.0);
            _timer.Tick += _timer_Tick;
            // However the window closes, its timer stops with it
            Closed += delegate { _timer.Stop(); };

            // Prevent the window from being closed with Alt+F4
            this.KeyDown += wnd_KeyDown;
        }


        void _timer_Tick(object sender, EventArgs e)
        {
            DoubleAnimation da = new DoubleAnimation(pbPhase1.Value + 1.0, TENTH_SECOND);
            pbPhase1.BeginAnimation(ProgressBar.ValueProperty, da);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            this.Close();
        }

        public void StartPhase1(ushort SetAddrMaxSeconds)
        {
            pbPhase1.Value = 0;
            pbPhase1.Maximum = SetAddrMaxSeconds;
            _timer.Start();
        }

        public void SetProcessFinished()
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(new AddDelegate(SetProcessFinished));
            else
            {
                IsProcessFinished = true;
            }
        }

        /// <summary>
        /// The finished flag is checked only on the next value change, so the window closes within
        /// a second after the device replies.
        /// </summary>
        private void pbPhase1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsProcessFinished)
            {
                _timer.Stop();
                this.Close();
            }
            else if (pbPhase1.Value >= pbPhase1.Maximum)
            {
                // If address is not responding to ping, we add times to wait just before to show the 'Close' button, 
                // in order to let the Control Lab Middleware service enough time to change and re-assign the IP,
                // and to the device enough time to come back to the new address
                pbPhase1.Maximum += 10;

                // Once completed we need to check if the device address has no more to have the provisional base form.
                SimpleDelegate d = delegate() {
                    if (CommonUtils.CheckIPAlive(this.addressToPing))
                    {
                        SetProcessFinished();
                    }
                };
                // Already on the UI thread, so the ping runs synchronously and blocks the window
                // for up to PING_TIMEOUT.
                this.Dispatcher.Invoke(d);
                // Close becomes available only after the first wait expires. Until then Alt+F4 is
                // also suppressed.
                btnClose.IsEnabled = true;
            }
        }

        private void wnd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
                e.Handled = true;
        }

        private delegate void SimpleDelegate();
    }
}
