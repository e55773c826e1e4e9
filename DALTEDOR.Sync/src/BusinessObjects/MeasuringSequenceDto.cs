/*
 * Measuring sequences numbered from 0 to 13. mf01 is 0, so fields of this type default to it.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum MeasuringSequenceDto {
        mf01 = 0,
        mf01u01 = 1,
        mf01u10 = 2,
        mf10 = 3,
        mf10u10 = 4,
        mf10u01 = 5,
        mf0101u0101 = 6,
        mf0110u0110 = 7,
        mf1010u1010 = 8,
        mf1001u1001 = 9,
        mf01u01_01u01 = 10,
        mf01u01_10u10 = 11,
        mf10u10_10u10 = 12,
        mf10u10_01u01 = 13
    }
}
