/*
 * Runs the pipe server on a background thread and connects one more client than its instance
 * limit, one after another. Each request must free its instance.
 */
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class NamedPipeServerTests
    {
        [Fact]
        public void EachRequestFreesItsPipeInstanceSoServingGoesOnPastTheLimit()
        {
            g2sConfigModel model = new g2sConfigModel(Path.Combine(TestEnvironment.Root, "no-such-cnwfolder.txt"));
            g2sNamedPipeServer server = new g2sNamedPipeServer(model, new g2sConfigViewModel(model, new GCSModel(), new GDriveModel()), new GDriveModel());
            new Thread(server.startNamedPipeServer) { IsBackground = true }.Start();

            // 20 instances at most; an empty line is answered by closing the pipe.
            for (int i = 0; i < 21; i++)
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", "gabatto2sharePipe", PipeDirection.InOut))
                {
                    client.Connect(5000);
                    // The writer is not disposed, since disposing it would close the client stream
                    // before the answer is read.
                    new StreamWriter(client) { AutoFlush = true }.WriteLine();
                    StreamReader reader = new StreamReader(client);
                    // Reading on a task lets a server that never closes fail the test after five
                    // seconds instead of hanging it.
                    Task<string> answer = Task.Run(() => reader.ReadLine());

                    Assert.True(answer.Wait(5000), "request " + i + " was never closed");
                    Assert.Null(answer.Result);
                }
            }
        }
    }
}
