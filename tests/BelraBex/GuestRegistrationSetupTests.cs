using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using BelraBex;
using GuestAPI;
using SPMS2CRS;
using Xunit;

namespace Tests.BelraBex
{
    [Collection("Database")]
    public class GuestRegistrationSetupTests : DatabaseTest
    {
        public GuestRegistrationSetupTests()
        {
            // Port 0 makes the system pick a free port. The listener is stopped only so that the
            // service can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            GuestAPIService.Start(port);
            GuestAPIClient.DefaultUrl = "http://127.0.0.1:" + port + "/";
            SetVenue(5, mFolder);
        }

        public override void Dispose()
        {
            // Each test starts the service on a new port, so each test must stop it.
            GuestAPIService.Stop();
            base.Dispose();
        }

        static SPMS2CRS.GuestRegistrationSetup setup(params string[] pFields)
        {
            SPMS2CRS.GuestRegistrationSetup setup = new SPMS2CRS.GuestRegistrationSetup();
            // Names longer than five characters are mandatory: "Passport" (8) is mandatory,
            // "Email" (5) is not.
            setup.Fields.AddRange(pFields.Select(f => new GuestRegistrationField { Name = f, Mandatory = f.Length > 5 }));
            return setup;
        }

        [Fact]
        public void SavedSetupComesBack()
        {
            Assert.True(global::BelraBex.GuestRegistrationSetup.SaveSetupInfo(setup("Name", "Passport", "Email")));

            SPMS2CRS.GuestRegistrationSetup loaded = new global::BelraBex.GuestRegistrationSetup().RegistrationSetupInfo;
            Assert.Equal(new[] { "Name False", "Passport True", "Email False" }, loaded.Fields.Select(f => f.Name + " " + f.Mandatory));
        }

        [Fact]
        public void SetupWithoutFieldsIsNotSaved()
        {
            Assert.False(global::BelraBex.GuestRegistrationSetup.SaveSetupInfo(setup()));
            Assert.Null(new global::BelraBex.GuestRegistrationSetup().RegistrationSetupInfo);
        }

        [Fact]
        public void SetupTheServiceRefusesIsNotSaved()
        {
            // The extra path segment sends the call to an address the service does not serve, so
            // the save must report false.
            GuestAPIClient.DefaultUrl += "nowhere/";
            Assert.False(global::BelraBex.GuestRegistrationSetup.SaveSetupInfo(setup("Name")));
        }

        [Fact]
        public void TypeOutsideAllowListIsRefused()
        {
            // The Hashtable is sent straight to the service, past SaveSetupInfo. The service
            // accepts the bytes, but loading must refuse the type, give null and log the type's
            // name.
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Hashtable { { "Fields", 1 } });
            Assert.True(GarletorCache.GuestAPI.SaveGuestRegistrationSetupInfo(stream.ToArray()));

            Assert.Null(new global::BelraBex.GuestRegistrationSetup().RegistrationSetupInfo);
            Assert.Contains("Type not allowed in guest registration setup: System.Collections.Hashtable", File.ReadAllText(Path.Combine(mFolder, "test.log")));
        }

        [Fact]
        public void StoppedServiceGivesNothing()
        {
            Assert.True(global::BelraBex.GuestRegistrationSetup.SaveSetupInfo(setup("Name")));
            // Once the service is stopped, loading gives null instead of throwing, and saving
            // gives false.
            GuestAPIService.Stop();

            Assert.Null(new global::BelraBex.GuestRegistrationSetup().RegistrationSetupInfo);
            Assert.False(global::BelraBex.GuestRegistrationSetup.SaveSetupInfo(setup("Name")));
        }
    }
}
