// Stand-in for Stylet's Screen and IScreenState: a view model that its owner activates, deactivates and closes.
using System;

namespace Stylet
{
    public interface IScreenState
    {
        bool IsActive { get; }

        event EventHandler Closed;

        void Activate();

        void Deactivate();

        void Close();
    }

    public class Screen : PropertyChangedBase, IScreenState
    {
        public bool IsActive { get; private set; }

        public event EventHandler Closed;

        void IScreenState.Activate()
        {
            if (IsActive)
            {
                return;
            }

            IsActive = true;
            OnActivate();
        }

        void IScreenState.Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            OnDeactivate();
        }

        void IScreenState.Close()
        {
            ((IScreenState)this).Deactivate();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }
    }
}
