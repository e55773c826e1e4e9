/*
 * Holds one telegram as the parser in GlBusProtocole fills it or as it is built for sending: kind,
 * address, control byte, and for long telegrams a data length and a payload buffer sized at
 * construction.
 */
namespace PribeVia
{
    public class GlBusFrame
    {
        public int MaxTelegramDataSize;

        public GlBusFrame(int maxTelegramDataSize)
        {
            MaxTelegramDataSize = maxTelegramDataSize;
            Daten = new byte[maxTelegramDataSize];
        }

        /// <summary>
        /// Compares kind, address and control byte. Short telegrams match on those alone; long ones
        /// also need equal Len and equal first Len bytes of Daten.
        /// </summary>
        public bool Equal(GlBusFrame frame)
        {
            if (GlBusFrameTyp != frame.GlBusFrameTyp)
            {
                return false;
            }

            if (AFeld != frame.AFeld)
            {
                return false;
            }

            if (CFeld != frame.CFeld)
            {
                return false;
            }

            if ((GlBusFrameTyp == GlBusFrameTyp.KurztelegrammMasterToSlave) ||
                (GlBusFrameTyp == GlBusFrameTyp.KurztelegrammSlaveToMaster))
            {
                return (true);
            }

            if (Len != frame.Len)
            {
                return false;
            }

            for (var idx = 0; idx < Len; idx++)
            {
                if (Daten[idx] != frame.Daten[idx])
                {
                    return false;
                }
            }

            return true;
        }

        public GlBusFrameTyp GlBusFrameTyp;
        public ushort Len;
        public byte CFeld;
        public ushort AFeld;
        public byte[] Daten;
    }
}
