/*
 * Report request: users are selected by UserCriteria, with UserField Variables, a ReportType,
 * pagination, sort options and a StartDate to EndDate window stepped by a Granularity TimeSpan;
 * the response wraps ReportResults.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class RunReportRequest : BaseRequest
    {
        public SearchCriteria<UserField> UserCriteria { get; set; }

        public List<UserField> Variables { get; set; }

        public ReportType Type { get; set; }

        public SearchPagination Pagination { get; set; }

        /// <summary>
        /// Nullable, so the request can be sent with no sort field.
        /// </summary>
        public UserField? SortBy { get; set; }

        public bool SortDescending { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public TimeSpan Granularity { get; set; }
    }

    public class RunReportResponse : BaseResponse
    {
        public ReportResults Results { get; set; }
    }
}
