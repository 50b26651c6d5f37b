/*
 * Holds one call's row data for display. It raises PropertyChanged only when CallEndTime is set,
 * so a bound view refreshes the end time, while the other properties show the values they had when
 * bound.
 */
using System.ComponentModel;

namespace TeldeVia
{
    public class CallListItem : INotifyPropertyChanged
    {
        public uint PatchID { get; set; }
        public string ResourceName { get; set; }
        public string CallStartTime { get; set; }
        private string _callEndTime;
        public string CallEndTime
        {
            get 
            {
                return this._callEndTime; 
            }
            set 
            { 
                this._callEndTime = value;
                this.OnPropertyChanged("CallEndTime");
            } 
        }

        protected void OnPropertyChanged(string propertyName) 
        { 
            // Raising is skipped when no handler is attached.
            if (this.PropertyChanged != null) 
            { 
                var e = new PropertyChangedEventArgs(propertyName); 
                this.PropertyChanged(this, e); 
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
