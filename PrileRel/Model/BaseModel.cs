/*
 * Gives model classes a PropertyChanged event, and a public OnPropertyChanged(name) that raises it
 * for the given property name and does nothing when no handler is subscribed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrileRel.Model
{
    public class BaseModel : INotifyPropertyChanged
    {
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
