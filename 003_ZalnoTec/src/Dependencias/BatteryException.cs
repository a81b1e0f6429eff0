/*
 * An exception whose message is the localized AppResources.lowBatteryUpdate text.
 */
using System;
using ZalnoTec.Resx;

namespace ZalnoTec.Dependencias
{
    public class BatteryException : Exception
    {
        public BatteryException() : base(AppResources.lowBatteryUpdate) { }
    }
}
