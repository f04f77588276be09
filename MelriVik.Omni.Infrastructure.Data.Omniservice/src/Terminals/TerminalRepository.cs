/*
 * Registers a device as an inventory or point-of-sale terminal and reads the last receipt number,
 * both through the inherited PostData. Registration maps the AppType enum to a short code and
 * posts it with the terminal and device ids. A non-blank returned value is stored under the
 * LicenceKey setting; otherwise that setting is removed.
 */
using System;
using System.Collections.Generic;
using MelriVik.Omni.Domain.DataModel.Base;
using MelriVik.Omni.Domain.Services.Pos.Terminals;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Terminals
{
    public class TerminalRepository : BaseRepository, IRemoteTerminalRepository, ITerminalRepository
    {
        public enum AppType
        {
            Inventory = 0,
            Pos = 1,
        }


        public string Registration(string terminalId, string uniqueDeviceId, AppType appType)
        {
            // An AppType value other than Inventory or Pos, such as one cast from 2, leaves the
            // code empty, and it is sent that way.
            string appTypestring = string.Empty;
            if (appType == AppType.Inventory)
            {
                appTypestring = "INV";
            }
            else if (appType == AppType.Pos)
            {
                appTypestring = "POS";
            }

            const string operation = "Registration";
            var parms = new { TerminalId = terminalId, AppType = appTypestring, UniqueDeviceId = uniqueDeviceId };
            var value = PostData<string>(parms, operation);
            // A null, empty or whitespace reply removes any LicenceKey saved by an earlier
            // registration. The reply is returned either way.
            if (!String.IsNullOrWhiteSpace(value))
            {
                CrossSettings.Current.AddOrUpdateValue("LicenceKey", value);
            }
            else
            {
                CrossSettings.Current.Remove("LicenceKey");
            }
            return value;
        }

        public string GetLastReceiptID(string terminalId)
        {
            const string operation = "ReceiptNumberGetLast";
            var parms = new { TerminalId = terminalId };
            return PostData<string>(parms, operation);
        }

    }
}
