namespace BRADENO.BusinessObjects.Enums
{
    /// <summary>
    /// Evaluation methods in the order of EvaluationMethodDto and of
    /// MSeriesDataService.EvaluationMethodXmlStr, which both index by the value.
    /// </summary>
    public enum EvaluationMethod
    {
        none, horizABHTXY, horizABHTDI, vertET, vertABET, horizABHT, horizHH, horizHT, horizH, horizT4Pkt,
        vertABHTDI, vertABHTE, horizET, vertABHT, vertABSchlitzwand, vertAB, vertAT, vertASchlitzwand, vertA,
        vertT4Pkt, vertL, horizS, horizST, vertABV, vertLT, vertABLT, horizABHTKal4Pkt, vertABHTKal4Pkt,
        horizABHTDIKal4Pkt, vertABHTDIKal4Pkt, horizABET, horizABHTE, horizEHT, horizABHTKal8Pkt,
        vertABHTKal8Pkt, horizABHTDIKal8Pkt, vertABHTDIKal8Pkt
    }
}
