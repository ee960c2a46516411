/*
 * A queue contract that takes jobs of type T until terminated.
 */
namespace Studio.Common.Jobs {
    public interface IJobQueue<T> {
        void Enqueue(T job);
        void Terminate();
    }
}
