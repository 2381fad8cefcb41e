using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Nortetec.Tests
{
    // The app started from SplashActivity by the host program (stubs/NortetecDroidHost), in its own process with a
    // fresh app folder, against a back-end stand-in of its own or none.
    public class AppStartTests
    {
        [Fact]
        public void FreshStartReachesOnboardingWhenTheBackEndAnswers()
        {
            using var server = new OwnServer();
            using var app = new HostProcess(server.Port);
            app.WaitFor("== Nortetec.Pages.StartPage");
            app.WaitFor("== Nortetec.Pages.OnboardingPage");
        }

        [Fact]
        public void StartWithoutTheBackEndShowsTheConnectionAlertAndCloses()
        {
            // A port held but not listening: nothing else can take it, and connections to it are refused.
            using var unused = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            unused.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            using var app = new HostProcess(((IPEndPoint)unused.LocalEndPoint).Port);
            app.WaitFor("[OK]");
            Assert.Contains("Test Internet connection", app.Output);
            app.Do("answer OK", "(app closed)");
            Assert.DoesNotContain("OnboardingPage", app.Output);
        }
    }
}
