/*
 * Holds a progress window that counts a scan up to a chosen number of seconds, and a parser that
 * cuts a byte array into fixed-width fields. StartPhase1 sets the bar's range and starts a
 * one-second DispatcherTimer, and each tick animates the bar one unit higher. When
 * pbPhase1_ValueChanged sees the value reach Maximum, it stops the timer, sets IsScanFinished and
 * closes. cNetIdentStruct reads its fields in one fixed sequence into dStruct and sets dData to
 * empty values.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace SeldeBex
{
    /// <summary>
    /// Interaction logic for ScanNetIdentProgressBar.xaml
    /// </summary>
    public partial class ScanNetIdentProgressBar : Window
    {
        /// <summary>
        /// Each step's animation length, well under the one-second tick, so a step ends before the
        /// next tick reads the value.
        /// </summary>
        private readonly TimeSpan TENTH_SECOND = TimeSpan.FromSeconds(0.1);

        DispatcherTimer _timer;

        public bool IsScanFinished
        {
            get { return (bool)GetValue(IsScanFinishedProperty); }
            set { SetValue(IsScanFinishedProperty, value); }
        }
        /// <summary>
        /// Starts false and becomes true only when the bar reaches its maximum, so closing through
        /// Button_Click or the frame leaves it false.
        /// </summary>
        public static readonly DependencyProperty IsScanFinishedProperty =
            DependencyProperty.Register("IsScanFinished", typeof(bool),
            typeof(ScanNetIdentProgressBar), new UIPropertyMetadata(false));

        public ScanNetIdentProgressBar()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1); //Update progress bar in every second
            _timer.Tick += _timer_Tick;
            // However the window closes, its timer stops with it
            Closed += delegate { _timer.Stop(); };
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Targets one unit above the current value; with Maximum 5, five ticks move the bar
            // 0→1→…→5, and the final animation frame lands exactly on 5.
            DoubleAnimation animation = new DoubleAnimation(
                pbPhase1.Value + 1, TENTH_SECOND);
            pbPhase1.BeginAnimation(ProgressBar.ValueProperty, animation);
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void StartPhase1(UInt16 scanSeconds)
        {
            pbPhase1.Value = 0;
            pbPhase1.Maximum = scanSeconds; //Scan duration in seconds
            // The timer only runs once this is called; the constructor just creates it.
            _timer.Start();
        }

        private void pbPhase1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Exact equality works because every step ends on a whole number; intermediate
            // animated values never equal Maximum until the last step ends.
            if (pbPhase1.Value == pbPhase1.Maximum)
            {
                _timer.Stop();
                this.IsScanFinished = true;
                Close();
            }
        }
   }

    public class cNetIdentStruct
    {
        public NetIdentStruct dStruct;
        public NetIdentData dData;

        public struct NetIdentData
        {
            public string MagicCookie;
            public uint Flags;
            public string DevEthAddress;
            public string DevIpAddress;
            public string DevName;
        }

        public struct NetIdentStruct
        {
            public byte[] D_magicCookie;
            public byte[] D_versionNumber;
            public byte[] D_opCode;
            public byte[] D_transactionId;
            public byte[] D_flags;
            public byte[] D_errorCode;
            public byte[] D_masterIpAddress;
            public byte[] D_masterPortNumber;
            public byte[] D_ipAddress;
            public byte[] D_ethernetAddress;
            public byte[] D_serialNumber;
            public byte[] D_deviceType;
            public byte[] D_deviceName;
            public byte[] D_AddressSwitch;
        };

        /// <summary>
        /// Reads 118 bytes as nine 4-byte fields, a 6-byte Ethernet address, two 4-byte fields, a
        /// 64-byte name and a final 4-byte field, with no byte swapping. ReadBytes returns a
        /// shorter or empty array when data runs out, so a short buffer truncates the later fields.
        /// A null Data throws before the try.
        /// </summary>
        public cNetIdentStruct(byte[] Data)
        {
            System.IO.MemoryStream reader = new System.IO.MemoryStream(Data, 0, Data.Length);

            System.IO.BinaryReader rdr;

            // The empty catch swallows any read error, leaving fields read so far set and the rest
            // null.
            try
            {
                rdr = new System.IO.BinaryReader(reader);
                
                dStruct.D_magicCookie = rdr.ReadBytes(4);

                dStruct.D_versionNumber = rdr.ReadBytes(4);

                dStruct.D_opCode = rdr.ReadBytes(4);

                dStruct.D_transactionId = rdr.ReadBytes(4);

                dStruct.D_flags = rdr.ReadBytes(4);

                dStruct.D_errorCode = rdr.ReadBytes(4);


                dStruct.D_masterIpAddress = rdr.ReadBytes(4);

                dStruct.D_masterPortNumber = rdr.ReadBytes(4);

                dStruct.D_ipAddress = rdr.ReadBytes(4);

                dStruct.D_ethernetAddress = rdr.ReadBytes(6);

                dStruct.D_serialNumber = rdr.ReadBytes(4);

                dStruct.D_deviceType = rdr.ReadBytes(4);

                dStruct.D_deviceName = rdr.ReadBytes(64);               

                dStruct.D_AddressSwitch = rdr.ReadBytes(4);

                // dData is not decoded from the bytes; its fields are only reset to empty strings
                // and 0.
                dData.MagicCookie = "";
                dData.Flags = 0;
                dData.DevIpAddress = "";
                dData.DevEthAddress = "";
                dData.DevName = "";
            }
            catch
            {
                
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                
                reader = null;
                rdr = null;
            }
        }

        /// <summary>
        /// Leaves every array and string in dStruct and dData null and Flags 0.
        /// </summary>
        public cNetIdentStruct()
        {

        }

    }
}
