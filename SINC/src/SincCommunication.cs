using PribeVia;
using System;

namespace SINC
{
    /// <summary>
    /// Builds, sends and checks probe request frames; each method returns 0 on success and a
    /// nonzero code naming the step that failed.
    /// </summary>
    public class SincCommunication
    {
        public const int Blocksize = 48; // max Blocksize des Protokolls
        public const int MaxCountRecursion = 3; // Anzahl Wiederholungen bei Kommunikationsfehler.
        public int TimeOut = 2000; // Antwortzeit in ms

        private GlBusProtocole _protocole;

        /// <summary>
        /// The outgoing frame is reused between calls, so concurrent calls on one instance would
        /// overwrite each other.
        /// </summary>
        private GlBusFrame _outFrame = new GlBusFrame(Blocksize);
        private GlBusFrame _inFrame = new GlBusFrame(Blocksize);


        public SincCommunication(GlBusProtocole protocole, int timeOut)
        {
            _protocole = protocole;
            TimeOut = timeOut;
        }

        public int GetVersion(int networkNo, out byte family, out byte version1, out byte version2, out byte version3)
        {
            family = 0;
            version1 = 0;
            version2 = 0;
            version3 = 0;

            try
            {
                _outFrame.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
                _outFrame.AFeld = (ushort)networkNo;
                // 0xFF is the version request; the reply must echo it and carry exactly 3 data
                // bytes.
                _outFrame.CFeld = 0xff;

                //send frame
                if (!_protocole.send_and_reply(_outFrame, out _inFrame, TimeOut))
                    return 1;

                // wait a symbol
                _protocole.WaitRs485();

                // check if the ID is correct
                if (_inFrame.AFeld != networkNo)
                {
                    return 2;
                }


                // chec answer
                if ((_inFrame.CFeld != 0xFF) || (_inFrame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster) || (_inFrame.Len != 3))
                {
                    return 3;
                }

                // return result
                family = _inFrame.Daten[0];
                version1 = _inFrame.Daten[1];
                // The third version byte packs two 4-bit parts, e.g. 0x23 gives version2 = 2 and
                // version3 = 3.
                version2 = Convert.ToByte((_inFrame.Daten[2] & 0xF0) >> 4);
                version3 = Convert.ToByte((_inFrame.Daten[2] & 0x0F));
            }
            catch
            {
                return 4;
            }

            return 0;
        }

        public int LeseMesswerte(int networkNo, int channelMask, out float[] mvalues, out bool[] status)
        {
            mvalues = null;
            status = null;

            try
            {
                // command build (all channels can be read)
                _outFrame.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammMasterToSlave; 
                _outFrame.AFeld = (ushort)networkNo;        
                _outFrame.CFeld = 18; // command lese Messwerte
                _outFrame.Len = 1;
                // Convert.ToByte throws for masks outside 0–255, which ends up as return code 6.
                _outFrame.Daten[0] = Convert.ToByte(channelMask);


                if (!_protocole.send_and_reply(_outFrame, out _inFrame, TimeOut))
                {
                    return 1; //timeout
                }

                // wait until rs458 ist empty. (4 chars)
                _protocole.WaitRs485();
                // Called twice so the bus has gone idle before the next frame is sent.
                _protocole.WaitRs485();
                //answer
                //byte A-Adresse = Netz Nr.
                //byte C-Class = command
                //byte Len =  Daten-Nutzbyte in Nutzbyte 

                //	Daten
                //	byte channels enabled      
                //   bit  0 ... Messkanal X  (0x01)      
                //   bit  1 ... Messkanal Y  (0x02)      
                //   bit  2 ... Messkanal Z  (0x04)      
                //   bit  3 ... Elevation    (0x08)      
                //   bit  4 ... Inkl. Drehsp.(0x10)  
                //   bit  5 ... unused       (0x20)
                //   bit  6 ... unused       (0x40)
                //   bit  7 ... unused       (0x80)
                // byte Status
                //   bit  0 ... status X (0 is ok)      (0x01)      
                //   bit  1 ... status Y (0 is ok)      (0x02)      
                //   bit  2 ... status Z (0 is ok)      (0x04)      
                //   bit  3 ... status Elevation (0 is ok)  (0x08)      
                //   bit  4 ... status Drehspeed (0 is ok)  (0x10)  
                //   bit  5 ... unused       (0x20)
                //   bit  6 ... unused       (0x40)
                //   bit  7 ... unused       (0x80)
                // byte filter  
                //	for each enabled channel one value (float)

                
                
                // check if the ID is correct
                if (_inFrame.AFeld != networkNo)
                {
                    return 2;
                }

                // check if the command is correct
                if ((_inFrame.CFeld != 18) || (_inFrame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster))
                {
                    return 3;
                }

                // check if the answer is valid
                if (_inFrame.Len < 3)
                {
                    return 4;
                }

                // read informations in front
                byte enabledMask = _inFrame.Daten[0];
                byte statusMask = _inFrame.Daten[1];

                //wieviel floats sind vorhanden?
                // anzahl der bits zählen
                int valuesCount = 0;
                // The count of set bits in the enabled-channel byte gives the number of floats
                // that follow.
                for (int i = 0; i < 8; i++)
                {
                    if ((((1 << i) & enabledMask) != 0)) valuesCount++;
                }

                // check answer 
                if (_inFrame.Len != (valuesCount * 4 + 3))
                {
                    return 5;
                }

                //create vectors
                mvalues = new float[valuesCount];
                status = new bool[valuesCount];

                // get values
                int valueIndex = 0;
                for (int i = 0; i < 8; i++)
                {
                    if ((((1 << i) & enabledMask) != 0))
                    {
                        // Floats are packed in bit order of the mask, starting after the 3 header
                        // bytes, and use the host byte order of BitConverter.
                        mvalues[valueIndex] = BitConverter.ToSingle(_inFrame.Daten, 3 + valueIndex * 4);
                        // A clear status bit means the channel is good, so true here means ok.
                        status[valueIndex] = ((((1 << i) & statusMask) == 0));
                        valueIndex++;
                    }
                }

                return 0;
            }
            catch
            {
                return 6;
            }
        }


        public int LeseStatus(int networkNo, out int statusValue)
        {
            statusValue = 0;

            try
            {
                _outFrame.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
                _outFrame.AFeld = (ushort)networkNo;
                _outFrame.CFeld = 22; // Command status

                if (!_protocole.send_and_reply(_outFrame, out _inFrame, TimeOut))
                {
                    return 1; //timeout
                }

                // wait until rs458 ist empty. (4 chars)
                _protocole.WaitRs485();
                _protocole.WaitRs485();
                // answer
                // check if the ID is correct
                if (_inFrame.AFeld != networkNo)
                {
                    return 2;
                }

                // check if the command is correct
                if ((_inFrame.CFeld != 22) || (_inFrame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster))
                {
                    return 3;
                }

                // check if the answer is valid
                if (_inFrame.Len != 2)
                {
                    return 4;
                }

                // read informations in front
                byte b1 = _inFrame.Daten[0];
                byte b2 = _inFrame.Daten[1];

                // The first byte is the high byte, e.g. 0x01, 0x02 gives 258.
                statusValue = (b1 << 8) + b2;

                return 0;
            }
            catch
            {
                return 6;
            }
        }
    }
}
