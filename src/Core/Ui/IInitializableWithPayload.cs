/*
 * Generic contract for objects that are initialized with one payload of type T.
 */
namespace Core.Ui
{
    public interface IInitializableWithPayload<T>
    {
        void Initialize(T payload);
    }
    
}
