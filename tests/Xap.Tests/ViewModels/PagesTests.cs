using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valmebex.Data;
using Xap.Application;
using Xap.Application.Pages;
using Xap.Application.Pages.Programming;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Communications;
using Xap.Tests.App;
using Xap.Tests.Device;
using Xunit;

namespace Xap.Tests.ViewModels
{
    // With the App tests: both hand Database a remote adapter of their own.
    [Collection("App")]
    public class PagesTests
    {
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
        }

        /// <summary>A logger with a modem and no script files that echoes each command it is sent.</summary>
        static XapDevice EchoLogger(int serial, out List<string> written)
        {
            var pipe = ScriptedUSB.Terminal(cmd => (cmd == "#LI" ? "dLI=XAP,16,1,1.02,1.00,1.01," + serial
                : cmd.StartsWith("#FRD") ? "dERROR=12,FRD,5" : "d" + cmd.Substring(1) + (cmd.Contains("=") ? "" : "=")) + "\r\nUm> ");
            written = pipe.Written;
            var logger = new XapDevice(new USBDevice(pipe));
            logger.QueryCommand(logger.LoggerInformation);
            return logger;
        }

        // About (job 13): the program's version at once, the database's when the page is shown.
        [Fact]
        public void AboutPageShowsTheProgramAndDatabaseVersions()
        {
            using (new FakeDatabase().Install())
            {
                var page = new AboutPage(new SynchronizationContext());
                Assert.Equal(typeof(AboutPage).Assembly.GetName().Version.ToString(), page.ApplicationVersion);

                page.OnNavigateTo();
                WaitFor(() => page.DatabaseVersion != null);

                Assert.Equal("3.1", page.DatabaseVersion);
            }
        }

        // Programming (job 8): the analogue channel page writes its edits into the channel's
        // command; 15-minute logging samples every 5 minutes and, with a modem, sends SMS data
        // every 15.
        [Fact]
        public void AnalogueChannelPageAppliesItsSettingsToTheChannel()
        {
            var device = new XapDevice(new USBDevice(ScriptedUSB.Terminal(cmd => null)));
            device.LoggerInformation.HasModem.Value = true;
            var channel = new AnalogueChannel(new FieldAnalogChannelDescriptor(), new ChannelIndex(1, ChannelType.Analogue), 0);
            var page = new AnalogConfigPage(channel, ChannelConfigPage.GetAllLogIntervals(), device, new XapConfig());
            page.Populate();

            page.IsEnabled = true;
            page.SelectedLoggingInterval = TimeInterval.FIFTEEN_MIN;
            page.PhysicalRange.PhysicalRange1 = 20;
            page.ApplySettings();

            var command = channel.AnalogueCommand;
            Assert.True(command.Enabled.Value);
            Assert.Equal(20f, command.ParameterP1.Value);
            Assert.Equal(TimeInterval.FIFTEEN_MIN, command.LogInterval.Value);
            Assert.Equal(TimeInterval.FIVE_MIN, command.SampleInterval.Value);
            Assert.Equal(TimeInterval.FIFTEEN_MIN, command.SMSDataInterval.Value);
        }

        // Programming (job 8): the digital channel page offers the calibration units by name, so
        // each entry's name is its own.
        [Fact]
        public void CalibrationUnitsHaveDistinctNames()
        {
            Assert.Equal(CalibrationUnit.AvaliableUnits.Length, CalibrationUnit.AvaliableUnits.Select(u => u.DisplayName).Distinct().Count());
        }

        // Programming (job 8): Apply on the remote data page writes its values into the config, so
        // Program (as ProgrammingPage does it) sends the new host and alarm numbers and FTP server.
        [Fact]
        public void RemoteDataSettingsReachTheLoggerOnProgram()
        {
            var logger = EchoLogger(111, out var written);
            var config = new XapConfig();
            config.SetupChannels(logger);
            var remote = new RemoteDataReportConfig(logger, config, new SynchronizationContext());
            remote.Populate();
            remote.HostNumber = "+4411";
            remote.AlarmNumber = "+4422";
            remote.FTPServerUrl = "ftp.example.com";
            Nav.Service.ClearHistory();
            remote.Apply.Execute(null);

            config.ProgramTo(logger, changesOnly: true);

            Assert.Contains(written, w => w.StartsWith("#SMSC=+4411,") && w.Contains(",+4422,"));
            Assert.Contains(written, w => w.StartsWith("#FTPC=ftp.example.com,"));
        }

        // Program many (job 8): programming another logger leaves the source logger's serial, the
        // information object of the source device that ProgrammingPage hands over.
        [Fact]
        public void ProgramManyKeepsItsSourceLogger()
        {
            var source = EchoLogger(111, out _);
            var config = new XapConfig();
            config.SetupChannels(source);
            config.From(source);
            var many = new ProgramManyPage(config, source.LoggerInformation, new SynchronizationContext()) { ProgramAutomatically = true };

            many.DeviceConnected(new XapDevice.ConnectionArgs(EchoLogger(222, out _)));
            WaitFor(() => many.Devices.Single().State == LoggerProcessState.Success);

            Assert.Equal(LoggerProcessState.Success, many.Devices.Single().State);
            Assert.Equal(111, many.SourceLoggerInfo.SerialNumber.Value);
        }

        // Network tests (job 9): the results of the logger's last network test, one row per network.
        [Fact]
        public void NetworkTestResultsListEachNetworkTheLoggerFound()
        {
            var pipe = ScriptedUSB.Terminal(cmd => cmd.StartsWith("#NWRES")
                ? "dNWRES=F,100912,15:07:34,Vodafone UK,75,3,O2 - UK,40,1\r\nUm> " : null);
            var page = new NetworkTestsPage(new SynchronizationContext(), new XapDevice(new USBDevice(pipe)));

            page.GetNetTestResults.Execute(null);
            WaitFor(() => page.HaveResults);

            Assert.True(page.HaveResults);
            Assert.Equal(new[] { "Vodafone UK 75(3)", "O2 - UK 40(1)" }, page.Results.Select(r => r.ToString()));
        }

        // PrimeProbe (job 10): a 3.40 probe's diameter is read in its own pipe units, and a
        // frequency outside the list selects the custom entry, ready to edit and program back.
        [Fact]
        public void PrimeProbeReadsItsDiameterAndCustomFrequency()
        {
            var probe = new ViewPrimeProbePage(new SynchronizationContext(), new PrimeProbeDevice("")).PrimeProbeDetails;
            probe.PopulateValues(new PrimeProbeData("3.40", 150, UnitsEnum.LitresPerSecond, 47, 1.0, UnitsEnum.Millimetre,
                Output.OutputEnum.Off, Output.OutputEnum.Off, "16 ms", 0, false, false, 1.0, 1.0, 0, 0, Mode.ModeEnum.Smart));

            probe.GetCurrentPrimeProbeData(out var data);
            Assert.Equal(150, probe.PipeDiameter);
            Assert.Same(probe.OutputFrequencyList.Last(), probe.SelectedOutputFrequency);
            Assert.True(probe.MaxFreqEnabled);
            Assert.Equal(150, data.PipeDiameter);
            Assert.Equal(47, data.MaximumFrequency);

            // A velocity entered in ft/s is programmed in m/s, and the flow follows it.
            probe.VelocityUnitsSelector.SelectedUnits = UnitsEnum.FeetPerSecond;
            probe.Velocity = 2 / 0.3048;
            probe.GetCurrentPrimeProbeData(out data);
            Assert.Equal(2.0, data.Velocity, 6);
            Assert.Equal(Math.PI * 0.075 * 0.075 * 2 * 1000, probe.Flow, 6);
        }

        // The insertion point given in the probe data is selected, and the one chosen goes back
        // into the data to program.
        [Fact]
        public void PrimeProbeKeepsItsInsertionPoint()
        {
            var probe = new ViewPrimeProbePage(new SynchronizationContext(), new PrimeProbeDevice("")).PrimeProbeDetails;
            probe.PopulateValues(new PrimeProbeData("3.40", 150, UnitsEnum.LitresPerSecond, 47, 1.0, UnitsEnum.Millimetre,
                Output.OutputEnum.Off, Output.OutputEnum.Off, "16 ms", 0, false, false, 1.0, 1.0, 0, 0, Mode.ModeEnum.Smart,
                false, InsertionPoint.InsertionEnum.SevenEights));
            Assert.Equal(InsertionPoint.InsertionEnum.SevenEights, probe.SelectedInsertionPoint.Point);

            probe.SelectedInsertionPoint = probe.InsertionPoints.Find(p => p.Point == InsertionPoint.InsertionEnum.OneEigth);
            probe.GetCurrentPrimeProbeData(out var data);
            Assert.Equal(InsertionPoint.InsertionEnum.OneEigth, data.InsertionPoint);
        }

        // With Automatic on, a 4 in pipe gets the factors of its 102 mm, at the centre line.
        [Fact]
        public void PrimeProbeFactorsComeFromTheDiameterInMillimetres()
        {
            var probe = new ViewPrimeProbePage(new SynchronizationContext(), new PrimeProbeDevice("")).PrimeProbeDetails;
            probe.PopulateValues(new PrimeProbeData("3.40", 4, UnitsEnum.LitresPerSecond, 47, 1.0, UnitsEnum.EnglishInches,
                Output.OutputEnum.Off, Output.OutputEnum.Off, "16 ms", 0, false, false, 1.0, 1.0, 0, 0, Mode.ModeEnum.Smart));
            probe.Automatic = true;

            probe.PipeDiameter = 4;

            Assert.Equal(new[] { 1.1345, 0.8441 }, new[] { probe.InsertionFactor, probe.ProfileFactor });
        }
    }
}
