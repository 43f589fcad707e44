/*
 * Result codes for node parameter operations: Ok is zero and every other code is negative. The
 * Description attributes supply readable texts through System.ComponentModel.
 */
using System.ComponentModel;

namespace ZensaTra.Network.RenteTia.Parameters
{
    public enum NodeParameterReturnCodes
    {
        Ok          =   0,
        [Description("size error, buffer too short")]
        ErrorSize   =  -100,
        [Description("unknown id")]
        ErrorID     =  -99,
        [Description("unsupported value")]
        ErrorValue  =  -98,
        [Description("unknown operation or network mode")]
        ErrorMode   =  -97,

        [Description("unknown error")]
        Error       =  -1,

        [Description("mode data to send/return")]
        More        =  -10,
    }
}
