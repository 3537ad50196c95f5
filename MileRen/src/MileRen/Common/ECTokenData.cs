/*
 * Plain property bag for one electronic-credential transaction: institution, operator, office,
 * business and device fields, plus outBizNo, extData and authNo, all strings.
 */
namespace MileRen.Common
{
    /// <summary>
    /// 电子凭证交易数据单元
    /// </summary>
    class ECTokenData
    {
        public string orgId { get; set; }
        public string operatorId { get; set; }
        public string operatorName { get; set; }
        public string officeId { get; set; }
        public string officeName { get; set; }
        public string businessType { get; set; }
        public string deviceType { get; set; }
        public string outBizNo { get; set; }
        public string extData { get; set; }
        public string authNo { get; set; }
    }
}
