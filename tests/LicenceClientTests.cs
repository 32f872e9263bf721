using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Ixvivik.ApplicationServicesClientHelper;
using Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;
using Xunit;

namespace Tests
{
    /// <summary>The licence server stand-in on a free port of 127.0.0.1, shared by the licence tests.</summary>
    public class LicenceServerFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server take any free port, so tests read Url and Port from it and never
        /// assume a number.
        /// </summary>
        public LicenseServer.Server Server { get; } = new LicenseServer.Server(0);

        public void Dispose()
        {
            // As a collection fixture this runs once, after every test in the "Licence" collection
            // has finished.
            Server.Stop();
        }

        public static ApplicationInformation AppInfo(string serverUrl)
        {
            // A null serverUrl suits the tests that never reach a server, such as the hardware id
            // and local checks.
            return new ApplicationInformation { AppCode = "LICTEST", ActivationCode = "ACT-LICTEST", CustomerCode = "", FeatureSet = "0", ServerURL = serverUrl };
        }
    }

    /// <summary>
    /// LicenceClientTests and LicenceDialogTests share this collection, so they share one server
    /// and never run at the same time as each other. Both set WebRequest.DefaultWebProxy, which is
    /// process-wide.
    /// </summary>
    [CollectionDefinition("Licence")]
    public class LicenceCollection : ICollectionFixture<LicenceServerFixture>
    {
    }

    [Collection("Licence")]
    public class LicenceClientTests
    {
        private readonly LicenceServerFixture fixture;

        public LicenceClientTests(LicenceServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The tests compare only State, so each entry wraps one helper call and returns just that
        /// value.
        /// </summary>
        private static readonly Dictionary<string, Func<ApplicationInformation, int>> Calls = new Dictionary<string, Func<ApplicationInformation, int>>
        {
            ["VerifyLicense"] = a => ApplicationServicesClientServerHelper.VerifyLicense(a, "AAAA-BBBB-CCCC").State,
            ["VerifyLicense2"] = a => ApplicationServicesClientServerHelper.VerifyLicense2(a, "AAAA-BBBB-CCCC").State,
            ["RegisterCustomer"] = a => ApplicationServicesClientServerHelper.RegisterCustomer(new CustomerInformation(), a, "AAAA-BBBB-CCCC").State,
            ["GetLicense"] = a => ApplicationServicesClientServerHelper.GetLicense(a, "AAAA-BBBB-CCCC").State,
            ["SendSMS"] = a => ApplicationServicesClientServerHelper.SendSMS(a, new SMSMessage()).State,
            ["DeleteSMS"] = a => ApplicationServicesClientServerHelper.DeleteSMS(a, "1", "ref").State,
            ["GetSMSBalanceDetails"] = a => ApplicationServicesClientServerHelper.GetSMSBalanceDetails(a).State,
            ["CheckUpdates"] = a => ApplicationServicesClientServerHelper.CheckUpdates(a, new ApplicationVersionInformation()).State,
        };

        [Fact]
        public void ServerCallGivesTheServersRefusal()
        {
            // With the server reachable, State carries the server's own refusal code and no local
            // failure code.
            Assert.Equal(LicenseServer.Server.Refused, Calls["VerifyLicense"](LicenceServerFixture.AppInfo(fixture.Server.Url)));
        }

        /// <summary>
        /// Each call has a failure code of its own for when nothing answers, distinct from the
        /// server's refusal.
        /// </summary>
        [Theory]
        [InlineData("VerifyLicense", 10)]
        [InlineData("VerifyLicense2", 10)]
        [InlineData("RegisterCustomer", 9)]
        [InlineData("GetLicense", 8)]
        [InlineData("SendSMS", 11)]
        [InlineData("DeleteSMS", 12)]
        [InlineData("GetSMSBalanceDetails", 13)]
        [InlineData("CheckUpdates", 14)]
        public void ServerCallGivesItsOwnFailureWithNoServer(string call, int localFailure)
        {
            // Nothing listens on a port that ClosedPort has just released, so the connection is
            // refused at once and does not wait for a timeout.
            Assert.Equal(localFailure, Calls[call](LicenceServerFixture.AppInfo("http://127.0.0.1:" + ClosedPort() + "/ApplicationServicesServer.asmx")));
        }

        /// <summary>
        /// Returns a loopback port that was free a moment ago: binding to port 0 makes the system
        /// pick one, and Stop releases it.
        /// </summary>
        private static int ClosedPort()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            return port;
        }

        [Fact]
        public void InternetAccessNeedsAWebsiteThatAnswers()
        {
            // The default proxy is process-wide, so it is saved here and put back in finally even
            // when an assert fails.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            try
            {
                // A proxy with no listener makes every website fetch fail, so the check must
                // report no access.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ClosedPort());
                Assert.False(ApplicationServicesClientServerHelper.CheckInternetAccess());
                // The stand-in answers the websites' fetches as their proxy.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + fixture.Server.Port);
                Assert.True(ApplicationServicesClientServerHelper.CheckInternetAccess());
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void HardwareIdIsThreeDashedGroupsOfFourAndStable()
        {
            // The hardware id is worked out locally, so no server URL is needed.
            ApplicationInformation appInfo = LicenceServerFixture.AppInfo(null);
            string id = ApplicationServicesHardwareIDHelper.GetHardwareID(appInfo);

            // The pattern is three groups of four capital letters joined by dashes, 14 characters
            // in all.
            Assert.Matches(new Regex("^[A-Z]{4}-[A-Z]{4}-[A-Z]{4}$"), id);
            Assert.Equal(id, ApplicationServicesHardwareIDHelper.GetHardwareID(appInfo));
        }

        /// <summary>
        /// A code of level 1 (the last letter, A) whose checksum letter (the 19th) is one off, so
        /// that no code built here is ever accepted.
        /// </summary>
        private static string WrongChecksumCode(ApplicationInformation appInfo)
        {
            // 18 letters of body; the checksum letter and the level letter make the code 20
            // characters.
            string body = "ABCDEFGHIJKLMNOPQR";
            // Adding 65 maps the remainder 0..24 onto 'A'..'Y'. The +1 shifts the letter one
            // place, and Y wraps round: a sum of 24 gives (24 + 1) % 25 = 0, which is 'A'.
            char checksum = (char)((ApplicationServicesEncodeDecodeHelper.CheckSumMulti(body, 25) + 1) % 25 + 65);
            // Encoded with this application's own code matrix, as a real code would be.
            string code = ApplicationServicesEncodeDecodeHelper.EncodeMatrix(body + checksum + "A", ApplicationServicesLicenseHelper.GetLicenseCodeMatrix(appInfo));
            // Puts a dash after every four characters except the last group, because (?!$) blocks
            // a trailing dash. 20 characters become five groups and 24 characters in all.
            return Regex.Replace(code, "(.{4})(?!$)", "$1-");
        }

        [Fact]
        public void LocalCheckRefusesTrialWrongLengthAndWrongChecksumCodes()
        {
            ApplicationInformation trial = LicenceServerFixture.AppInfo(null);
            // The activation code marks this as a trial licence, which the local check refuses.
            trial.ActivationCode = "Trial License";
            trial.LicenseCode = WrongChecksumCode(trial);
            Assert.False(ApplicationServicesLicenseHelper.VerifyLicenseLocal(trial));

            ApplicationInformation undashed = LicenceServerFixture.AppInfo(null);
            // Without dashes the code has 20 characters, not 24, so its length is wrong.
            undashed.LicenseCode = WrongChecksumCode(undashed).Replace("-", "");
            Assert.False(ApplicationServicesLicenseHelper.VerifyLicenseLocal(undashed));

            ApplicationInformation badChecksum = LicenceServerFixture.AppInfo(null);
            badChecksum.LicenseCode = WrongChecksumCode(badChecksum);
            Assert.False(ApplicationServicesLicenseHelper.VerifyLicenseLocal(badChecksum));
        }

        [Fact]
        public void DatesAndMatrixEncodingsRoundTrip()
        {
            Assert.Equal("1FC7E9", ApplicationServicesEncodeDecodeHelper.EncodeDate(new DateTime(2025, 12, 31)));
            // DecodeDate takes the dashed form of the same six characters.
            Assert.Equal(new DateTime(2025, 12, 31), ApplicationServicesEncodeDecodeHelper.DecodeDate("1F-C7E9"));

            int[] matrix = ApplicationServicesLicenseHelper.GetLicenseCodeMatrix(LicenceServerFixture.AppInfo(null));
            string text = "ABCDEFGHIJKLMNOPQRST";
            string encoded = ApplicationServicesEncodeDecodeHelper.EncodeMatrix(text, matrix);
            // This checks that the matrix really changes the text, so the round trip below proves
            // something.
            Assert.NotEqual(text, encoded);
            Assert.Equal(text, ApplicationServicesEncodeDecodeHelper.DecodeMatrix(encoded, matrix));
        }
    }
}
