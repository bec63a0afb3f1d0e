// Stand-in for New UI Widgets' IViewData (an item view filled from its data).
namespace UIWidgets
{
    public interface IViewData<T>
    {
        void SetData(T item);
    }
}
