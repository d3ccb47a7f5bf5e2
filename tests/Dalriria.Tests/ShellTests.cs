/*
 * Checks that file paths sent over the named pipe are held back until the application state has
 * all three Ready flags, then arrive as one upload message. The test sends states missing one flag
 * each, before and after the pipe send, and expects nothing recorded. The full Ready state should
 * then release both paths together. A later pipe send, made while already Ready, should arrive on
 * its own.
 */
using System.Collections.Generic;
using Dalriria.Core.Messenger;
using Dalriria.Core.Network;
using Xunit;

namespace Dalriria.Tests
{
    [Collection("Dalriria")]
    public class ShellTests
    {
        private const string PipeName = "Dalriria.WindowsApp.Pipe";
        /// <summary>
        /// Each partial state below clears exactly one of these three flags.
        /// </summary>
        private const JSApplicationState Ready = JSApplicationState.Authenticated | JSApplicationState.HasConnectivity | JSApplicationState.DalririaReachable;
        private readonly MessageManager _messages = MessageManager.Shared;

        private void SendState(JSApplicationState state)
        {
            _messages.SendMessage(new JSMessage(JSMessageNames.ApplicationState, state));
        }

        [Fact]
        public void PipedPathsWaitForAReadyStateAndArriveTogether()
        {
            var recorder = new Recorder(JSMessageNames.FilesReceivedForUpload);
            SendState(Ready & ~JSApplicationState.DalririaReachable);

            // The expected list shows that the double colon splits the two paths and that the
            // space inside the first path is kept.
            new JSPipeClient().Send("/tmp/a b.png::/tmp/c.txt", PipeName, 5000);
            SendState(Ready & ~JSApplicationState.Authenticated);
            SendState(Ready & ~JSApplicationState.HasConnectivity);
            Assert.True(recorder.IsEmpty(1000));

            SendState(Ready);
            var files = (IDictionary<string, object>)recorder.Next().Data;
            Assert.Equal(new[] { "/tmp/a b.png", "/tmp/c.txt" }, files["FileList"]);
            Assert.Equal("My Uploads", files["Destination"]);

            // Ready has already been sent, so this single path is expected without a further state
            // message.
            new JSPipeClient().Send("/tmp/d.txt", PipeName, 5000);
            Assert.Equal(new[] { "/tmp/d.txt" }, ((IDictionary<string, object>)recorder.Next().Data)["FileList"]);
        }
    }
}
