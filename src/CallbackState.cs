/*
 * Pairs a callback with a state object so Execute can later invoke the callback with that state; a
 * null Callback makes Execute do nothing.
 */
namespace VALMEBEX
{
    public class CallbackState
    {
        public SingleAction<object> Callback
        {
            get;
            set;
        }

        public object State
        {
            get;
            set;
        }

        public void Execute()
        {
            if (Callback != null)
            {
                Callback(State);
            }
        }

        public CallbackState(SingleAction<object> callback, object state)
        {
            Callback = callback;
            State = state;
        }
    }
}
