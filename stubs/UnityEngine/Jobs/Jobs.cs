// Stand-in for Unity.Jobs: the job interfaces; a job is its Execute, run by whoever holds it.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
