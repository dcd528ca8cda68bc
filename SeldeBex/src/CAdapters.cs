/*
 * Holds one network adapter entry for data binding: a description, an IP address, a display text
 * built from both, and a checked flag. Each Set method stores its value and raises PropertyChanged
 * only when the value differs. The event's add and remove accessors update the shared handler list
 * with a compare-and-swap loop, so handlers attached from several threads at once are not lost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SeldeBex
{
    public class CAdapters : INotifyPropertyChanged
    {
        PropertyChangedEventHandler propChangedEvent;

        /// <summary>
        /// Assigning these auto-properties directly raises no PropertyChanged. Only the Set methods
        /// below notify.
        /// </summary>
        public string Description { get; set; }
        public string IpAddress { get; set; }
        public string Text { get; set; }
        public bool IsChecked { get; set; }

        public CAdapters(string Desc, string IpAddr, bool IsCheck)
        {
            // No handler can be attached before the constructor returns, so these calls only store
            // values and raise nothing.
            SetDescription( Desc );
            SetIpAddress( IpAddr );
            // Text is built from the values just stored. For example, Desc "Wired" and IpAddr "x"
            // give "Wired: x".
            SetText( Description + ": " + IpAddress );
            SetIsChecked( IsCheck );
        }

        #region PropChanged
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var handler = this.propChangedEvent;
                PropertyChangedEventHandler assumedHandler;
                do
                {
                    assumedHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(assumedHandler, value);
                    // CompareExchange installs the combined delegate only if the field still holds
                    // the one read earlier. If another thread replaced it in between, the loop
                    // retries from the newer value.
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propChangedEvent, newHandler, assumedHandler);
                } while (!object.ReferenceEquals(handler, assumedHandler));
            }

            remove
            {
                var handler = this.propChangedEvent;
                PropertyChangedEventHandler assumedHandler;
                do
                {
                    assumedHandler = handler;
                    // Delegate.Remove returns the list unchanged when value was never added, so
                    // removing an unknown handler still ends the loop after one pass.
                    var newHandler = (PropertyChangedEventHandler)Delegate.Remove(assumedHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propChangedEvent, newHandler, assumedHandler);
                } while (!object.ReferenceEquals(handler, assumedHandler));
            }
        }

        public void NotifyPropertyChanged(string propName)
        {
            if (this.propChangedEvent != null)
                this.propChangedEvent(this, new PropertyChangedEventArgs(propName));
        }
        #endregion PropChanged

        public void SetDescription( string value )
        {
            // Strings compare by value here, so storing an equal string, or null again, raises no
            // event.
            if( Description != value )
            {
                Description = value;
                NotifyPropertyChanged( "Description" );
            }
        }

        public void SetIpAddress( string value )
        {
            if( IpAddress != value )
            {
                IpAddress = value;
                NotifyPropertyChanged( "IpAddress" );
            }
        }

        public void SetText( string value )
        {
            if( Text != value )
            {
                Text = value;
                NotifyPropertyChanged( "Text" );
            }
        }

        public void SetIsChecked( bool value )
        {
            if( IsChecked != value )
            {
                IsChecked = value;
                NotifyPropertyChanged( "IsChecked" );
            }
        }
     }   
}
