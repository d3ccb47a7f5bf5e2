/*
 * An immutable message: a name matched against listeners' ListenTo and an optional payload whose
 * type depends on the name.
 */
namespace Dalriria.Core.Messenger
{
    public class JSMessage
    {
        public string Name { get; private set; }

        public object Data { get; private set; }

        public JSMessage(string name) : this(name, null)
        {
        }

        public JSMessage(string name, object data)
        {
            Name = name;
            Data = data;
        }
    }
}
