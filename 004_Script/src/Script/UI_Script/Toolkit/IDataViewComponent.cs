/*
 * View component holding a readable and writable Data value of type T.
 */
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit
{
    public interface IDataViewComponent<T>
    {
        T Data { get; set; }
    }
}
