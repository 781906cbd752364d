/*
 * Fetches random alliances from AllianceService and keeps at most the sample size given to the
 * constructor.
 */
using MM.Online;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MM.Online.Requests
{
    public class SampleSearchRequest : ServiceRequest
    {
        private int m_sampleSize;
        public SampleSearchRequest(int sampleSize)
        {
            m_sampleSize = sampleSize;
            // Starting with an empty list means Alliances is never null, even on failure.
            Alliances = new List<MM.Online.Models.ServerAlliance>();
        }

        public List<MM.Online.Models.ServerAlliance> Alliances { get; private set; }

        protected override IEnumerator ProcessRequest()
        {
            yield return TryLogin();
            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            var searchRequest = allianceService.SearchRandomAlliance();
            yield return searchRequest.Wait();

            Status = searchRequest.Request.Status;

            // Success needs only non-null data, and the loop then requires Data.Alliances to be
            // non-null.
            if (searchRequest.Data != null)
            {
                IsSuccessful = true;
                // The bound is min(sampleSize, returned count). A sample size of 5 with 12 results
                // keeps the first 5, with 3 results keeps all 3, and 0 keeps none.
                for (int a = 0; a < Mathf.Min(m_sampleSize, searchRequest.Data.Alliances.Count); a++)
                {
                    Alliances.Add(searchRequest.Data.Alliances[a]);
                }
            }
        }
    }
}
