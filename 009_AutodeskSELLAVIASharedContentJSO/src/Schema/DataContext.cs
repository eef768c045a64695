/*
 * Abstract JSON base that also implements INotifyPropertyChanged. NotifyPropertyChanged reads the
 * event delegate under a lock on this instance and then invokes that copy. It does nothing when no
 * handler is attached.
 */
using System.ComponentModel;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    public abstract class DataContext : SELLAVIABaseJSON, INotifyPropertyChanged
    {
        public void NotifyPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler;
            lock (this) // just in case someone wants to clear the event from dangerous threads
            {
                handler = PropertyChanged;
            }
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
