using System.ComponentModel;

namespace LX500_StatusMon
{
    /// <summary>
    /// One row of the RFID tab's grid: a tag's data and how often it was found by the reads.
    /// </summary>
    public class RFIDTag : INotifyPropertyChanged
    {
        private string _rfidData = "";
        private int _readAttempts;
        private int _readsFound;

        public event PropertyChangedEventHandler PropertyChanged;

        public RFIDTag()
        {
        }

        /// <summary>
        /// A tag just read: it counts as one read attempt that found it.
        /// </summary>
        public RFIDTag(string rfidData)
        {
            RFIDData = rfidData;
            IncrementReadAttempt(true);
        }

        public string RFIDData
        {
            get { return _rfidData; }
            set
            {
                _rfidData = value;
                OnPropertyChanged(nameof(RFIDData));
                OnPropertyChanged(nameof(ASCIIValue));
            }
        }

        public string ASCIIValue
        {
            get { return RFIDCmd.RFIDDataToString(_rfidData); }
        }

        /// <summary>
        /// Reads that found the tag out of all reads, e.g. "3/4".
        /// </summary>
        public string Result
        {
            get { return string.Format("{0}/{1}", _readsFound, _readAttempts); }
        }

        public int ReadPercent
        {
            get { return _readAttempts == 0 ? 0 : _readsFound * 100 / _readAttempts; }
        }

        public void IncrementReadAttempt(bool found)
        {
            _readAttempts++;
            if (found)
            {
                _readsFound++;
            }
            OnPropertyChanged(nameof(Result));
            OnPropertyChanged(nameof(ReadPercent));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
