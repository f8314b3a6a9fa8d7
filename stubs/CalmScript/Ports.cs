// Stand-in for the CalmScript visual-scripting ports: values a node reads from its inputs and writes to its outputs (the graph runtime sets and reads them).
namespace CalmScript
{
    public class InputPort<T>
    {
        public T Value { get; set; }

        public static implicit operator T(InputPort<T> port)
        {
            return port == null ? default(T) : port.Value;
        }
    }

    public class ArrayInputPort<T>
    {
        public T[] Values { get; set; }

        public T[] GetValue()
        {
            return Values;
        }
    }

    public class OutputPort<T>
    {
        public T Value { get; set; }
    }
}
