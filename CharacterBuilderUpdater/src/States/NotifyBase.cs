/*
 * Raises PropertyChanged with a property name so bindings refresh. The handler is copied to a
 * local first, so an unsubscribe after the null check cannot cause a null call.
 */
namespace CharacterBuilderUpdater.States
{
    using System.ComponentModel;

    public class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
