using UnityEngine;
using UnityEngine.UI;

namespace MT.Common
{
    // 통하 결제가 완료되면 받아오는 정보
    public class ToyBillingInfo
    {
        /// <summary>
        /// Receipt data returned once a purchase completes.
        /// </summary>
        public string ProductId; // itemId
        public string StampToken;
        public string ServicePayload; // ToyServicePayload 오브젝트를 넣어주세요.
    }
}
