/*
 * Shows scan progress in two phases. Phase 1 is timed: StartPhase1 sets the first bar's maximum to
 * the scan seconds, and a one-second DispatcherTimer nudges it up by one until it reaches that
 * maximum, which stops the timer and raises PhaseComplete(1). Found devices are counted through
 * AddNewItem, which may be called from any thread and is marshalled to the UI thread, so
 * StartPhase2 must come after the counting and takes FoundItems as the second bar's maximum. Each
 * AddScannedItem moves the second bar by one, and PhaseComplete(2) fires when it reaches
 * FoundItems, or at once if nothing was found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SeldeBex
{
    public partial class ScanProgressBar : Window
    {
        public static readonly DependencyProperty FoundItemsProperty =
          DependencyProperty.Register("FoundItems", typeof(int), typeof(ScanProgressBar), new UIPropertyMetadata(0));

        public int FoundItems
        {
            set { this.SetValue(FoundItemsProperty, value); }
            get { return (int)this.GetValue(FoundItemsProperty); }
        }

        public static readonly DependencyProperty IsScanFinishedProperty =
            DependencyProperty.Register("IsScanFinished", typeof(bool), typeof(ScanProgressBar), new UIPropertyMetadata(false));

        public bool IsScanFinished
        {
            set { this.SetValue(IsScanFinishedProperty, value); }
            get { return (bool)this.GetValue(IsScanFinishedProperty); }
        }

        public delegate void PhaseCompleteDelegate(int phase);
        public event PhaseCompleteDelegate PhaseComplete;

        private DispatcherTimer _timer;

        private int _scannedItems;

        public ScanProgressBar()
        {
            InitializeComponent();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1.0);
            _timer.Tick += _timer_Tick;
            // However the window closes, its timer stops with it
            Closed += delegate { _timer.Stop(); };
        }

        TimeSpan TENTH_SECOND = TimeSpan.FromSeconds(0.1);

        void _timer_Tick(object sender, EventArgs e)
        {
            // Each tick animates from the current value to one more over a tenth of a second, so a
            // 5-second scan reaches 5 after five ticks.
            DoubleAnimation da = new DoubleAnimation(pbPhase1.Value + 1.0, TENTH_SECOND);
            pbPhase1.BeginAnimation(ProgressBar.ValueProperty, da);
        }

        private delegate void AddDelegate();

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void StartPhase1(ushort scanSeconds)
        {
            pbPhase1.Value = 0;
            pbPhase1.Maximum = scanSeconds;
            _timer.Start();
        }

        public void StartPhase2()
        {
            _scannedItems = 0;
            pbPhase2.Value = 0;
            // With zero found items no AddScannedItem will move the bar, so completion has to be
            // signalled here or phase 2 would never end.
            pbPhase2.Maximum = FoundItems;
            if (pbPhase2.Maximum == 0)
            {
                IsScanFinished = true;
                if (IsScanFinished && PhaseComplete != null)
                    PhaseComplete(2);
            }
        }

        public void AddNewItem()
        {
            // Invoke is synchronous, so a worker thread waits until the count has been updated on
            // the UI thread.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(new AddDelegate(AddNewItem));
            else
            {
                FoundItems = FoundItems + 1;
            }
        }

        public void AddScannedItem()
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(new AddDelegate(AddScannedItem));
            else
            {
                _scannedItems++;
                DoubleAnimation da = new DoubleAnimation(_scannedItems, TENTH_SECOND);
                pbPhase2.BeginAnimation(ProgressBar.ValueProperty, da);
            }
        }

        private void pbPhase1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged also fires for intermediate animation frames; only the last frame lands
            // exactly on the whole-number target, so with Maximum 5 the fifth tick's final frame
            // stops the timer and raises PhaseComplete(1).
            if (pbPhase1.Value == pbPhase1.Maximum)
            {
                _timer.Stop();

                if (PhaseComplete != null)
                    PhaseComplete(1);
            }
        }

        private void pbPhase2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Recomputed on every change; with 3 found items, the third AddScannedItem animates
            // the bar to 3, and its last frame sets IsScanFinished and raises PhaseComplete(2).
            IsScanFinished = pbPhase2.Value == pbPhase2.Maximum;
            if (IsScanFinished && PhaseComplete != null)
                PhaseComplete(2);
        }
    }
}
