namespace Valmebex.MVVM.Messaging
{
    /// <summary>
    /// The argument of a navigation message: where to go.
    /// </summary>
    public class NavigationArgs<T>
    {
        public NavigationArgs(T destination)
        {
            this.Destination = destination;
        }

        public T Destination { get; private set; }
    }
}
