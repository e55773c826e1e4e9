/*
 * Lists evaluation methods by explicit integer values from 0 to 36. Apart from none, every name
 * starts with horiz or vert. Keep the numbers unchanged, because stored or transmitted integer
 * values map back to members through them.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum EvaluationMethodDto
    {
        /// <summary>
        /// Zero is the default, so an InMeasurementDto whose EvaluationMethod was never set reads
        /// as none.
        /// </summary>
        none = 0,

        horizABHTXY = 1,

        horizABHTDI = 2,

        vertET = 3,

        vertABET = 4,

        horizABHT = 5,

        horizHH = 6,

        horizHT = 7,

        horizH = 8,

        horizT4Pkt = 9,

        vertABHTDI = 10,

        vertABHTE = 11,

        horizET = 12,

        vertABHT = 13,

        vertABSchlitzwand = 14,

        vertAB = 15,

        vertAT = 16,

        vertASchlitzwand = 17,

        vertA = 18,

        vertT4Pkt = 19,

        vertL = 20,

        horizS = 21,

        horizST = 22,

        vertABV = 23,

        vertLT = 24,

        vertABLT = 25,

        horizABHTKal4Pkt = 26,

        vertABHTKal4Pkt = 27,

        horizABHTDIKal4Pkt = 28,

        vertABHTDIKal4Pkt = 29,

        horizABET = 30,

        horizABHTE = 31,

        horizEHT = 32,

        horizABHTKal8Pkt = 33,

        vertABHTKal8Pkt = 34,

        horizABHTDIKal8Pkt = 35,

        vertABHTDIKal8Pkt = 36
    }
}
