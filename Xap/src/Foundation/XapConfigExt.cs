/*
 * Extension methods that move an XapConfig between a logger device and text files. From fills the
 * config from the device, first parsing command scripts held on the device and then querying
 * whatever they left unanswered, and ProgramTo sends the config back followed by fixed FTP, time
 * sync and commissioning commands. Both choose their commands through GetRequiredCommands, which
 * filters by pending changes, application version and derived channels. SetupChannels builds the
 * channel list from LoggerInformation, which must be filled before it runs, and ExportTo and
 * ImportFrom write and read one command string per line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.DeviceCommands;
using Valmebex.Utilities;

namespace Xap.Foundation
{
    public static class XapConfigExt
    {
        private const string TAG = "Xap Config Extensions";

         /// <summary>
         /// Only analogue channels with AutoZeroOnProgram set are zeroed; digital channels are not
         /// touched.
         /// </summary>
         public static void AutoZeroChannels(this XapConfig config, XapDevice device)
        {
            foreach (AnalogueChannel channel in config.AnalogueChannels)
            {
                if (channel.AutoZeroOnProgram)
                {
                    channel.AutoZero(device);
                }
            }
        }


        /// <summary>
        /// Sends the config to the device in a fixed order: script file, command batch, restored
        /// unique fields, FTP file details, time sync when the device has a modem, then the
        /// commissioning flag.
        /// </summary>
        public static void ProgramTo(this XapConfig config, XapDevice device, bool changesOnly = false, bool preserveUniqueFields = false)
        {
            var commands = GetRequiredCommands(config, changesOnly);

            // The script is built from every required command, so it lists all of them even when
            // changesOnly limits what is sent.
            var allCommands = GetRequiredCommands(config, false);

            // Written before the commands.Any() check, so the device gets the script even when
            // there is nothing else to program.
            WriteScriptCommands(allCommands, device);

            var preservedName = new Name();
            var preservedHost = new HostBlock();
            if (preserveUniqueFields)
            {
                // Site name and host block are read before the batch overwrites them, so they can
                // be restored afterwards.
                device.QueryCommand(preservedName);
                device.QueryCommand(preservedHost);
            }

            if (commands.Any())
            {
                try
                {
                    SendCommandBatch(device, commands, changesOnly ? CommandFormat.ChangesOnly : CommandFormat.Normal);

                    if (preserveUniqueFields)
                    {
                        // Restore Name.
                        preservedName.SiteName.HasChanged = true;
                        device.SendCommand(preservedName, CommandFormat.Normal);

                        // Restore Host block
                        var host = new HostBlock();
                        // Re-queried after the batch so only the phone number differs from what
                        // the device now holds, and the ChangesOnly send puts back just that
                        // number.
                        device.QueryCommand(host);
                        host.PhoneNumber.Value = preservedHost.PhoneNumber.Value;
                        host.ToString(CommandFormat.ChangesOnly);
                        device.SendCommand(host, CommandFormat.ChangesOnly);
                    }

                    var file = new FTPFileDetails();
                    file.SiteName.Value = config.Name.SiteName.Value;
                    // An empty site name falls back to the logger serial number; SiteID is always
                    // sent blank.
                    if (String.IsNullOrEmpty(file.SiteName.Value))
                        file.SiteName.Value = config.LoggerInformation.SerialNumber.Value.ToString();

                    file.SiteID.Value = String.Empty;
                    device.SendCommand(file);

                    // Uses the device's own LoggerInformation here, not the config's copy.
                    if (device.LoggerInformation.HasModem.Value == true && device.LoggerInformation.HasModem.Value != null)
                    {
                        var time = new TimeSync();
                        if (config.DisableGPRSScript)
                        {
                            time.DoSync.Value = false;
                        }
                        else
                        {
                            // Fixed sync schedule: every 30 days, first after 15 days, DST not
                            // ignored, adjustment threshold 5.
                            time.DoSync.Value = true;
                            time.DaysBetweenSync.Value = 30;
                            time.DaysUntilSync.Value = 15;
                            time.IgnoreDST.Value = false;
                            time.AdjustmentThreshold.Value = 5;
                        }
                        device.SendCommand(time);
                    }

                    // The commissioning flag is sent last, after all other programming.
                    var commissioning = new CommissioningMode();
                    commissioning.CommisioningModeFlag.Value = true;
                    device.SendCommand(commissioning);

                    Log.Message(TAG, "Programming complete.");
                }
                catch (XapCommandException e)
                {
                    Log.Error(TAG, "Programming failed.", e);
                }
            }
            else
            {
                Log.Message(TAG, "No changes to program");
            }
        }


        /// <summary>
        /// Fills the config from the device. Commands answered by lines in the device's current and
        /// nv scripts are parsed from those lines, and only the rest are queried one by one.
        /// </summary>
        public static void From(this XapConfig config, XapDevice device)
        {
            try
            {
                Version appVersion = null;
                Version.TryParse(config.LoggerInformation.ApplicationVersion.Value, out appVersion);

                IEnumerable<XapCommand> requiredCommands = GetRequiredCommands(config);

                requiredCommands = requiredCommands.ApplyCommandScript("config/current.hcs", device);
                requiredCommands = requiredCommands.ApplyCommandScript("config/nv.hcs", device);

                SendCommandBatch(device, requiredCommands, CommandFormat.Query);

                // Shadow pairings are rebuilt from the freshly queried flags.
                ReassignShadowChannels(config);
            }
            catch (TimeoutException)
            {
                Log.Error(TAG, "Populating config from device failed.");
            }
            catch (CommandParseException)
            {
                Log.Error(TAG, "Populating config from device failed.");
            }
        }

        /// <summary>
        /// Queries LoggerInformation first because the channel counts and analogue descriptors come
        /// from it.
        /// </summary>
        public static void SetupChannels(this XapConfig config, XapDevice device)
        {
            device.QueryCommand(config.LoggerInformation);
            SetupChannels(config, config.LoggerInformation);
        }

        /// <summary>
        /// Uses flags already held in the config; here the parent is the channel one lower of the
        /// same type for both types, so digital 3 as a shadow attaches to digital 2.
        /// </summary>
        public static void ReassignShadowChannels(this XapConfig config)
        {
            Channel parent;
            foreach (var chan in config.Channels.ToList().Where(p => p.Configuration.IsShadowChannel.Value.Value))
            {
                parent = null;

                if ((parent = config.Channels.FirstOrDefault(p => p.Index.Equals(new ChannelIndex(chan.Index.ChannelNumber - 1, chan.Index.ChannelType)))) != null)
                {
                    parent.ShadowChannel = chan;
                }
            }
        }

        /// <summary>
        /// Queries each channel's shadow flag from the device. A digital shadow pairs with the
        /// channel one lower and an analogue one with the channel two lower. A channel of any other
        /// type is skipped.
        /// </summary>
        public static void ReassignShadowChannels(this XapConfig config, XapDevice device)
        {
            // Iterates a copy, so the channel list can change while shadows are assigned.
            foreach (var chan in config.Channels.ToList())
            {
                ChannelConfigCommand command = null;
                int parentIndex = 0;
                switch (chan.Index.ChannelType)
                {
                    case ChannelType.Digital:
                        command = new DigitalChannelConfiguration(chan.Index.ChannelNumber);
                        parentIndex = chan.Index.ChannelNumber - 1;
                        break;
                    case ChannelType.Analogue:
                        parentIndex = chan.Index.ChannelNumber - 2;
                        command = new AnalogueChannelConfiguration(chan.Index.ChannelNumber);
                        break;
                }

                // Channel types other than digital and analogue get no query and keep their
                // current pairing.
                if (command == null)
                    continue;

                // The query fills the command's fields from the device; analogue 4 flagged as a
                // shadow then attaches to analogue 2.
                device.SendCommand(command, CommandFormat.Query);

                if (command.IsShadowChannel.Value.Value)
                {
                    Channel parent;
                    if ((parent = config.Channels.FirstOrDefault(p => p.Index.Equals(new ChannelIndex(parentIndex, chan.Index.ChannelType)))) != null)
                    {
                        parent.ShadowChannel = chan;
                        chan.Configuration.IsShadowChannel.Value = true;
                        // Accepting the change keeps the restored flag from counting as an unsent
                        // change when ProgramTo runs with changesOnly.
                        chan.Configuration.IsShadowChannel.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// A version that failed to parse makes every command unsupported, so GetRequiredCommands
        /// then returns an empty list.
        /// </summary>
        private static bool IsVersionSupported(Version appVersion, XapCommand command)
        {
            if (appVersion == null)
                return false;

            if (command is IVersionLimited)
            {
                return (command as IVersionLimited).IsSupported(appVersion);
            }
            return true;
        }

        /// <summary>
        /// Drops commands for derived channels unless the version is at least 3.6: with 3.5 they
        /// are dropped, with 3.6 they are kept.
        /// </summary>
        private static bool FilterDerivedChannels(Version appVersion, XapCommand command)
        {
            if (command is ChannelIndexCommand)
            {
                ChannelIndexCommand f = (command as ChannelIndexCommand);
                return !(f.ChannelIndex.IsDerived && !(appVersion != null && appVersion >= XapConfig.WASTE_WATER_VERSION));
            }
            return true;
        }

        /// <summary>
        /// Appends without clearing, so a second call adds a second set of channels.
        /// </summary>
        public static void SetupChannels(this XapConfig config, LoggerInformation loggerInfo)
        {
            for (int i = 0; i < loggerInfo.DigitalChannels.Value; i++)
            {
                var d = new DigitalChannel(new ChannelIndex(i + 1, ChannelType.Digital));
                config.Channels.Add(d);
            }

            int j = 1;
            // j counts every descriptor, including unavailable ones, so with descriptors
            // available, unavailable, available the channels are analogue 1 and analogue 3.
            foreach (FieldAnalogChannelDescriptor descr in loggerInfo.AnalogueChannels.Channels)
            {
                if (descr.IsAvaliable)
                {
                    config.Channels.Add(new AnalogueChannel(descr, new ChannelIndex(j, ChannelType.Analogue), Convert.ToInt32(loggerInfo.PressureRating.Value)));
                }
                j++;
            }
        }

        /// <summary>
        /// Builds the getcfg script from the query strings of volatile commands that are writable
        /// or are LoggerInformation, leaving out those with the listed prefixes, and sends the
        /// script as one command.
        /// </summary>
        private static void WriteScriptCommands(this IEnumerable<XapCommand> commands, XapDevice device)
        {
            var script = new ScriptFile("\\Config\\getcfg.hcs");
            foreach (var command in commands)
            {
                if (!command.IsReadOnly || command is LoggerInformation)
                {
                    var cmd = command.ToString(CommandFormat.Query);
                    if (!cmd.StartsWith("#FRD") && !cmd.StartsWith("#DT") && !cmd.StartsWith("#FWS") && !cmd.StartsWith("#TOT") && !cmd.StartsWith("#LI") && command.IsVolatile)
                    {
                        script.AppendLine(cmd);
                    }
                }
            }

            device.SendCommand(script);
        }


        /// <summary>
        /// Reads a script file from the device and parses each line into every command whose
        /// response matches it. A command that parses is removed, so the result holds the commands
        /// still needing a query.
        /// </summary>
        private static IEnumerable<XapCommand> ApplyCommandScript(this IEnumerable<XapCommand> commands, string file, XapDevice device)
        {
            var list = commands.ToList();
            
            try
            {
                var read = new FileRead(file);
                device.QueryCommand(read);

                for (int i = 0; i < read.Lines.Count; i++)
                {
                    string line = read.Lines[i];
                    // Materialised with ToList because list is changed inside the loop below.
                    var match = list.Where(p => p.VerifyResponse(line)).ToList();

                    if (match.Any())
                    {
                        foreach (var command in match)
                        {
                            if (command.TryParse(line))
                            {
                                list.Remove(command);
                            }
                            else
                            {
                                Log.Warning(TAG, String.Format("Failed to parse command from script file {0} (line {1}): {2}", file, i, line));
                            }
                        }
                    }
                    else
                    {
                        Log.Warning(TAG, String.Format("No matching command found for line line {1} from script file {0}: {2}", file, i, line));
                    }
                }
            }
            catch (DeviceErrorException e)
            {
                // A missing file only warns, and the full list comes back so every command is
                // queried; other device errors are logged and the list is returned as far as it
                // got.
                if (e.Error.ErrorType.Value == ErrorCode.INVALID_FILENAME)
                    Log.Warning(TAG, String.Format("Command Script file {0} does not exist", file));
                else
                    Log.Error(TAG, e);
            }
            return list;
        }

        /// <summary>
        /// Sends over a snapshot of the commands. With continueOnFailure true, a timeout or command
        /// error is logged and the next command is still sent; other exception types always
        /// propagate.
        /// </summary>
        private static void SendCommandBatch(XapDevice device, IEnumerable<XapCommand> commands, CommandFormat format = CommandFormat.Normal, bool continueOnFailure = true)
        {
            foreach (var command in commands.ToList())
            {
                try
                {
                    device.SendCommand(command, format);
                }
                catch (TimeoutException e)
                {
                    Log.Error(TAG, e);
                    if (!continueOnFailure)
                        throw;
                    Log.Message(TAG, "Continuing...");
                }
                catch (XapCommandException e)
                {
                    Log.Error(TAG, e);
                    if (!continueOnFailure)
                        throw;
                    Log.Message(TAG, "Continuing...");
                }
            }
        }

        public static void ExportTo(this XapConfig config, FileInfo file)
        {
            // CreateNew makes the open fail if the file already exists, so an earlier export is
            // never overwritten.
            using (var stream = file.Open(FileMode.CreateNew, FileAccess.Write))
                config.ExportTo(stream);
        }

        public static void ExportTo(this XapConfig config, Stream stream)
        {
            // The match is on the exact runtime type, so only LoggerInformation itself is left out
            // of the export.
            var ignoreTypes = new Type[] { typeof(LoggerInformation) };

            using (var writer = new StreamWriter(stream))
            {
                foreach (var command in config.GetAllCommands())
                {
                    if (ignoreTypes.Contains(command.GetType()))
                        continue;

                    writer.WriteLine(command.ToString(CommandFormat.ForceAll));
                }

                writer.Flush();
            }
        }

        public static void ImportFrom(this XapConfig config, FileInfo file, bool acceptChanges)
        {
            using (var stream = file.Open(FileMode.Open, FileAccess.Read))
                config.ImportFrom(stream, acceptChanges);
        }

        public static void ImportFrom(this XapConfig config, Stream stream, bool acceptChanges)
        {
            using (var reader = new StreamReader(stream))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // The commands are fetched again for each line, so a modem flag parsed from an
                    // earlier line changes which commands are offered for later lines.
                    var commands = config.GetAllCommands();
                    foreach (var command in commands)
                    {
                        // Every command whose response matches parses the line, not only the
                        // first, and a parse failure is logged and reading goes on.
                        if (command.VerifyResponse(line))
                        {
                            try
                            {
                                command.Parse(line, acceptChanges);
                            }
                            catch (XapCommandException)
                            {
                                Log.Warning(TAG, String.Format("Failed to parse command string '{0}'", line));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps commands that pass all filters: changed when changesOnly is set, supported by the
        /// parsed application version, not a derived channel below 3.6, and never an AlarmProfile.
        /// The result is materialised into a list.
        /// </summary>
        public static List<XapCommand> GetRequiredCommands(this XapConfig config, bool changesOnly = false)
        {
            Version appVer = null;
            Version.TryParse(config.LoggerInformation.ApplicationVersion.Value, out appVer);

            var commands = config.GetAllCommands().Where(p =>
            {
                    return (!changesOnly || p.HasChanges) &&
                     IsVersionSupported(appVer, p) && FilterDerivedChannels(appVer, p) && 
                     (!(p is AlarmProfile));
            });
            return commands.ToList();
        }
    }
}
