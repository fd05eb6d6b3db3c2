/*
 * Exercises ApipClient through its debug dump and through a live local HTTP endpoint. Each debug
 * test enables debug mode and points the dump folder at a temp directory before Start. It then
 * adds keyed values after Start, calls SendAll and inspects the analytics_*.csv files written
 * there, and finally calls Stop and deletes the folder. The server test binds an HttpListener on a
 * free loopback port and lets Stop deliver the pending data. It then checks the posted body, and
 * checks that a later send with the listener closed does not throw.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;

namespace Melmedex.Apip.Client.Tests
{
    [TestFixture]
    public class TestApipClient
    {
        [Test]
        public void Test_Debug_Dump_Of_Data()
        {
            ApipClient client = new ApipClient(new MockApipClientInfo());
            client.SetEnableDebugMode(true);
            // All debug tests share this folder name, and each deletes it recursively in finally,
            // so dump files from one test are not counted by the next.
            string debugFolder = Path.Combine(Path.GetTempPath(), "ApipTests");
            Directory.CreateDirectory(debugFolder);
            try
            {
                client.SetDebugDumpFolderPath(debugFolder);
                client.Start();
                client.AddData("key1", "JUnk");
                client.AddData("key2", 1213);
                client.AddData("key3", false);
                client.AddData("key4", true);
                client.SendAll();

                // Only the top level of the folder is searched, and one send with pending data is
                // expected to leave exactly one file.
                var files = Directory.GetFiles(debugFolder, "analytics_*.csv", SearchOption.TopDirectoryOnly);
                Assert.AreEqual(1, files.Length);

                var contents = File.ReadAllText(files[0]);
                Assert.IsTrue(contents.Contains("key1"));
                Assert.IsTrue(contents.Contains("JUnk"));
                Assert.IsTrue(contents.Contains("key2"));
                Assert.IsTrue(contents.Contains("1213"));
                Assert.IsTrue(contents.Contains("key2"));
                // Booleans are expected as digits, true as 1 and false as 0, which matches the
                // key2,1 check in the server test below.
                Assert.IsTrue(contents.Contains("0"));
                Assert.IsTrue(contents.Contains("key3"));
                Assert.IsTrue(contents.Contains("1"));
            }
            finally
            {
                client.Stop();
                Directory.Delete(debugFolder, true);
            }
        }

        [Test]
        public void Test_Each_Send_Should_Create_A_New_Debug_Dump_File()
        {
            ApipClient client = new ApipClient(new MockApipClientInfo());
            client.SetEnableDebugMode(true);
            string debugFolder = Path.Combine(Path.GetTempPath(), "ApipTests");
            Directory.CreateDirectory(debugFolder);
            try
            {
                client.SetDebugDumpFolderPath(debugFolder);
                client.Start();
                client.AddData("key1", "JUnk");
                client.SendAll();
                // This pauses between the two sends, and the assertion below expects each send to
                // have left its own file.
                Thread.Sleep(10);
                client.AddData("key2", "123");
                client.SendAll();

                var files = Directory.GetFiles(debugFolder, "analytics_*.csv", SearchOption.TopDirectoryOnly);
                Assert.AreEqual(2, files.Length);
            }
            finally
            {
                client.Stop();
                Directory.Delete(debugFolder, true);
            }
        }

        [Test]
        public void Test_Adding_Data_With_Same_Key_Should_Replace_Old_Data()
        {
            ApipClient client = new ApipClient(new MockApipClientInfo());
            client.SetEnableDebugMode(true);
            string debugFolder = Path.Combine(Path.GetTempPath(), "ApipTests");
            Directory.CreateDirectory(debugFolder);
            try
            {
                client.SetDebugDumpFolderPath(debugFolder);
                client.Start();
                client.AddData("key1", "JUnk");
                // The same key is given a value of another type, and the later integer is expected
                // to replace the string rather than sit beside it in the dump.
                client.AddData("key1", 18940147);
                client.SendAll();

                var files = Directory.GetFiles(debugFolder, "analytics_*.csv", SearchOption.TopDirectoryOnly);
                Assert.AreEqual(1, files.Length);

                var contents = File.ReadAllText(files[0]);
                Assert.IsTrue(contents.Contains("key1"));
                Assert.IsTrue(contents.Contains("18940147"));
                Assert.IsFalse(contents.Contains("JUnk"));
            }
            finally
            {
                client.Stop();
                Directory.Delete(debugFolder, true);
            }
        }

        [Test]
        public void Test_Send_Should_Clear_Added_Data_Cache()
        {
            ApipClient client = new ApipClient(new MockApipClientInfo());
            client.SetEnableDebugMode(true);
            string debugFolder = Path.Combine(Path.GetTempPath(), "ApipTests");
            Directory.CreateDirectory(debugFolder);
            try
            {
                client.SetDebugDumpFolderPath(debugFolder);
                client.Start();
                client.AddData("key1", "JUnk");
                client.AddData("key2", 1213);
                client.SendAll();

                var files = Directory.GetFiles(debugFolder, "analytics_*.csv", SearchOption.TopDirectoryOnly);
                Assert.AreEqual(1, files.Length);

                // Send again to check if it creates another file
                // This should not create another file as cache should be cleared from previous send
                client.SendAll();
                files = Directory.GetFiles(debugFolder, "analytics_*.csv", SearchOption.TopDirectoryOnly);
                Assert.AreEqual(1, files.Length);
            }
            finally
            {
                client.Stop();
                Directory.Delete(debugFolder, true);
            }
        }

        [Test]
        public void Test_Adding_Data_With_Null_As_Key_And_Data_Should_Not_Raise_Any_Exceptions()
        {
            ApipClient client = new ApipClient(new MockApipClientInfo());
            // The client is never started here, so this only shows that AddData tolerates a null
            // key and a null value before Start.
            Assert.DoesNotThrow(() => client.AddData(null, null));
        }

        [Test]
        public void Test_Stop_Should_Send_Data_To_Server_And_Not_Throw_When_Server_Is_Gone()
        {
            // Binding port 0 lets the operating system pick a free port, and stopping this
            // listener right away frees that port for the HttpListener.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string server = "localhost:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/apip/";
            portFinder.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + server);
            listener.Start();
            // This serves exactly one request in the background and returns its body, and closing
            // the response lets the client's request complete.
            Task<string> received = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    string body = reader.ReadToEnd();
                    context.Response.Close();
                    return body;
                }
            });

            // ServerClientInfo changes only the server URL, so the name and identifier checked
            // below still come from MockApipClientInfo.
            ApipClient client = new ApipClient(new ServerClientInfo(server));
            client.Start();
            client.AddData("key1", "JUnk");
            client.AddData("key2", true);
            // No SendAll runs before this, so the request the listener sees is expected to come
            // from Stop itself.
            client.Stop();
            listener.Close();

            // Result blocks until the background task has read one request, so the assertions see
            // the body that Stop posted.
            string contents = received.Result;
            // The body is expected as key,value pairs, with the client identity and operating
            // system fields added alongside the caller's keys.
            StringAssert.Contains("ApplicationName,TestApplication", contents);
            StringAssert.Contains("ApplicationGuid,936439C7-FA3B-4868-80A9-F33E91627296", contents);
            StringAssert.Contains("OperatingSystem,", contents);
            StringAssert.Contains("key1,JUnk", contents);
            StringAssert.Contains("key2,1", contents);

            // By now the client is stopped and the listener closed, so this send has no server to
            // reach and only needs to return without throwing.
            client.AddData("key3", 3);
            Assert.DoesNotThrow(() => client.SendAll());
        }

        /// <summary>
        /// Re-listing IApipClientInfo makes the interface map to this class's new
        /// AnalyticsServerUrl. Without it, the client would still see the base property, because a
        /// member declared with new hides the base one only for callers typed as ServerClientInfo.
        /// </summary>
        private class ServerClientInfo : MockApipClientInfo, IApipClientInfo
        {
            private string _server;

            public ServerClientInfo(string server)
            {
                _server = server;
            }

            public new string AnalyticsServerUrl
            {
                get { return _server; }
            }
        }
    }
}
