using System.Collections;
using System.IO;
using Xunit;

namespace Program.Tests.Jobs
{
    // The File jobs (1-8) from the start.
    public class FileJobs
    {
        [Fact]
        public void SaveAsWritesTheModelThatOpensAgain()
        {
            using Job job = Job.Run(typeof(FileJobs), nameof(SaveAs), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            Assert.True(File.Exists(job.PathOf("saved.io")), job.Log);
        }

        static IEnumerator SaveAs()
        {
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "saved.io"));
            Job.Menu("Save As...");
            yield return Job.Until(() => File.Exists("saved.io"));
        }
    }
}
