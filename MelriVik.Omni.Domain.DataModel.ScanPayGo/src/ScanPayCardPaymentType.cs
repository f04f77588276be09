/*
 * Lists card payment choices, which data contract serialization writes by member name.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MelriVik.Omni.Domain.DataModel.ScanPayGo.Setup
{
    [DataContract]
    public enum ScanPayCardPaymentType
    {
        [EnumMember]
        Demo = 0,
        [EnumMember]
        Braintree = 1,
    }
}
