using SELDANOR.Drivers;

namespace GALRALIX.Logic
{
    /// <summary>
    /// Values written into MesswertRec and Kanalinfo by the probe: the channel categories are the
    /// line-sensor categories in Konstanten (KAT_AUS marks a slot that is switched off), OK is the
    /// error class of a good value.
    /// </summary>
    public static class MRecConst
    {
        public const int OK = 0;
        public const int EINGTYP_ANAEING = Konstanten.etSpannungAnalog;

        public const int KAT_AUS = Konstanten.KTUnbekannterLiniensensor;
        public const int KAT_DS_A = Konstanten.KTA;
        public const int KAT_DS_B = Konstanten.KTB;
        public const int KAT_DS_H = Konstanten.KTH;
        public const int KAT_DS_H_2 = Konstanten.KTHII;
        public const int KAT_DS_T = Konstanten.KTT;
        public const int KAT_DSV_V = Konstanten.KTV;
        public const int KAT_DSbII_S = Konstanten.KTS;
    }
}
