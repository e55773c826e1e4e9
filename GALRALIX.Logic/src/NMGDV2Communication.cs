/*
 * Builds request frames for the bus protocol, sends them with send_and_reply and checks each reply
 * before decoding its data bytes. Each method fills the shared _outFrame and receives the reply
 * into _inFrame. It then checks the address, the control field and frame type, and the length, in
 * that order, so the first failing check sets the return code.
 */
using System;
using PribeVia;

namespace GALRALIX.Logic
{
    /// <summary>
    /// Request and reply calls on the Pribevia. Each returns 0 on success, 1 for no reply, 2 for
    /// a reply from another address and 3 for an unexpected control field or frame type. Higher
    /// codes mean a length error or an exception. Both frames are shared by all calls of an
    /// instance.
    /// </summary>
    public class NMGDV2Communication
    {
        public int TimeOut;
        
        /// <summary>
        /// Buffer capacity of each frame.
        /// </summary>
        public const int Blocksize = 48;
        private PribeVia.GlBusProtocole _protocole;
        private PribeVia.GlBusFrame _outFrame = new GlBusFrame(Blocksize);
        private PribeVia.GlBusFrame _inFrame = new GlBusFrame(Blocksize);

        public const int MaxCountRecursion = 3;

        public NMGDV2Communication(GlBusProtocole protocole, int timeOut)
        {
            _protocole = protocole;
            TimeOut = timeOut;
        }

        /// <summary>
        /// Sends a short frame with control field 0xff and expects a long reply of exactly three
        /// bytes: family, first version byte, and a byte split into nibbles. A third byte of 0x4A
        /// gives version2 4 and version3 10.
        /// </summary>
        public int GetVersion(int networkNo, out byte family, out byte version1, out byte version2, out byte version3)
        {
            family = version1 = version2 = version3 = 0;

            try
            {
                _outFrame.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
                _outFrame.AFeld = (UInt16) networkNo;
                _outFrame.CFeld = 0xff;

                if (!_protocole.send_and_reply(_outFrame, out _inFrame, TimeOut))
                    return 1;

                _protocole.WaitRs485();

                if (_inFrame.AFeld != networkNo)
                    return 2;
                if (!(_inFrame.CFeld == 0xff && _inFrame.GlBusFrameTyp == GlBusFrameTyp.LangtelegrammSlaveToMaster && _inFrame.Len == 3))
                    return 3;

                family   = _inFrame.Daten[0];
                version1 = _inFrame.Daten[1];
                version2 = Convert.ToByte((_inFrame.Daten[2] & 0xF0) >> 4);
                version3 = Convert.ToByte(_inFrame.Daten[2] & 0x0F);
            }
            catch
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Requests the channels in channelMask with control field 18. A mask outside 0 to 255
        /// makes Convert.ToByte throw, which returns 6.
        /// </summary>
        public int LeseMesswerte(int networkNo, int channelMask, out float[] mvalues)
        {
            mvalues = null;

            try
            {
                _outFrame.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammMasterToSlave;
                _outFrame.AFeld = (UInt16)networkNo;
                _outFrame.CFeld = 18;
                _outFrame.Len = 1;
                _outFrame.Daten[0] = Convert.ToByte(channelMask);

                if (!_protocole.send_and_reply(_outFrame, out _inFrame, TimeOut))
                    return 1;

                _protocole.WaitRs485();
                _protocole.WaitRs485();

                if (_inFrame.AFeld != networkNo)
                    return 2;

                if (!((_inFrame.CFeld == 18) && (_inFrame.GlBusFrameTyp == GlBusFrameTyp.LangtelegrammSlaveToMaster)))
                    return 3;

                if (_inFrame.Len < 1)
                    return 4;

                // The reply's first byte tells which channels follow, and its set bits give the
                // float count. For 0x13 (bits 0, 1 and 4) three floats are expected, so Len must
                // be 13 and the values start at offsets 1, 5 and 9.
                byte rmask = _inFrame.Daten[0];
                int count = 0;
                for (int i = 0; i < 8; i++)
                    if ((1 << i & rmask) != 0)
                        count++;

                if (_inFrame.Len != count * sizeof(Single) + 1)
                    return 5;

                mvalues = new float[count];

                int index = 0;
                for (int i = 0; i < 8; i++)
                    if ((1 << i & rmask) != 0)
                    {
                        // BitConverter.ToSingle reads in the machine's byte order. Values are
                        // stored in ascending bit order of the reply mask, so the reply mask, not
                        // channelMask, decides the layout.
                        mvalues[index] = BitConverter.ToSingle(_inFrame.Daten, 1 + index*sizeof(Single));
                        index++;
                    }
            }
            catch
            {
                return 6;
            }

            return 0;
        }

        /// <summary>
        /// Asks with control field 29 for one data byte, whose bit 0 sets horizontal and bit 1 sets
        /// horizontalMitB. Any other reply length returns 4.
        /// </summary>
        public int LeseSondenvariante(int networkNo, out bool horizontal, out bool horizontalMitB)
        {
            horizontal = false;
            horizontalMitB = false;

            try
            {
                _outFrame.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
                _outFrame.AFeld = (UInt16)networkNo;
                _outFrame.CFeld = 29;

                if (!_protocole.send_and_reply(_outFrame, out _inFrame, TimeOut))
                    return 1;

                _protocole.WaitRs485();
                _protocole.WaitRs485();

                if (_inFrame.AFeld != networkNo)
                    return 2;

                if (!((_inFrame.CFeld == 29) && (_inFrame.GlBusFrameTyp == GlBusFrameTyp.LangtelegrammSlaveToMaster)))
                    return 3;

                if (_inFrame.Len != 1)
                    return 4;

                byte bits = _inFrame.Daten[0];
                horizontal    = (bits & 0x01) > 0;
                horizontalMitB = (bits & 0x02) > 0;
            }
            catch
            {
                return 6;
            }

            return 0;
        }
    }
}
