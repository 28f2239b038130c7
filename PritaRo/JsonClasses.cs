/*
 * Defines the Newtonsoft.Json shapes of request and response bodies as nested classes whose
 * lowercase property names match the JSON keys. Requests pair an Auth credential object with a
 * payload, as in tickets, knowledge-base searches and RMA creation. Warranty and shipping
 * responses share a pattern: a status object with a numeric code and a description, next to an
 * info object. Some string properties carry [DefaultValue("")], which matters only under a
 * non-default DefaultValueHandling.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace PritaRo
{
    public class JsonClasses
    {
        
        /// <summary>
        /// Credentials embedded under the "auth" key of each request wrapper below.
        /// </summary>
        public class Auth
        {
            public string username { get; set; }
            public string password { get; set; }
            public string email { get; set; }
        }

        /// <summary>
        /// Request body carrying nothing but credentials.
        /// </summary>
        public class AuthContainer
        {
            public Auth auth { get; set; }
        }



        /// <summary>
        /// Ticket request body: {"auth": {...}, "ticket": {...}}.
        /// </summary>
        public class TicketContainer
        {
            public Auth auth { get; set; }
            public Ticket ticket { get; set; }
            
        }

        public class Ticket
        {
            public string source { get; set; }
            public string title { get; set; }
            public string description { get; set; }
            public int priority { get; set; }
            /// <summary>
            /// Json.NET ignores [DefaultValue] under its default Include handling. With Populate, a
            /// missing key becomes "" instead of null; with Ignore, an empty string is left out
            /// when serializing.
            /// </summary>
            [DefaultValue("")]
            public string referenceNum { get; set; }
        }

        public class TicketResponse
        {
            [DefaultValue("")]
            public string message { get; set; }
            [DefaultValue("")]
            public string ticketNumber { get; set; }
        }


        public class WarrantyInfoDetails
        {
            public string serial { get; set; }
            public string product { get; set; }
            public string productDesc { get; set; }
            public string productLine { get; set; }
            public string warrantyStatus { get; set; }
            /// <summary>
            /// Json.NET converts a date string into DateTime; a value that is not a date fails
            /// deserialization.
            /// </summary>
            public DateTime warrantyExpire { get; set; }
            public string rmaSupport { get; set; }
        }

        public class WarrantyStatus
        {
            public int code { get; set; }
            public string description { get; set; }
        }

        /// <summary>
        /// Any key missing from the JSON leaves its property null, so callers need to check status
        /// and info before use.
        /// </summary>
        public class WarrantyInfo
        {
            public WarrantyStatus status { get; set; }
            public WarrantyInfoDetails info { get; set; }
        }



        /// <summary>
        /// The property names carry an "ar" or "rr" prefix because they are the keys inside the
        /// separate "ar" and "rr" objects of WarrantyServicePrice.
        /// </summary>
        public class WarrantyServiceAr
        {
            public string arServicePart { get; set; }
            public double arServiceFee { get; set; }
            public string arServiceCurrency { get; set; }
        }

        public class WarrantyServiceRr
        {
            public string rrServicePart { get; set; }
            public double rrServiceFee { get; set; }
            public string rrServiceCurrency { get; set; }
        }

        public class WarrantyServicePrice
        {
            public string crmPriceList { get; set; }
            public WarrantyServiceAr ar { get; set; }
            public WarrantyServiceRr rr { get; set; }
        }

        public class ShippingStatus
        {
            public int code { get; set; }
            public string description { get; set; }
        }

        public class ShippingInfo
        {
            public string rmaNumber { get; set; }
            public string rmaType { get; set; }
            public ShippingInfoShip shipping { get; set; }
        }

        public class ShippingInfoShip
        {
            public string rmaTracking { get; set; }
            public DateTime shipDate { get; set; }
            public string shipProduct { get; set; }
            public string shipSerial { get; set; }
        }

        /// <summary>
        /// Same status-plus-info layout as WarrantyInfo, with the shipping details nested one level
        /// deeper under info.shipping.
        /// </summary>
        public class ShippingStatusMain
        {
            public ShippingStatus status { get; set; }
            public ShippingInfo info { get; set; }
        }


        public class KnowledgeBaseProductResponse
        {
            /// <summary>
            /// The JSON value must parse as a Guid, or deserialization throws.
            /// </summary>
            public Guid productId { get; set; }
            public string productName { get; set; }
            public int count { get; set; }
        }

        public class KnowledgeBaseReleaseResponse
        {
            public int releaseId { get; set; }
            public string name { get; set; }
            public DateTime releaseDate { get; set; }
        }

        /// <summary>
        /// Search request sent with credentials; product, release name and keywords are plain
        /// strings.
        /// </summary>
        public class KnowledgeBaseIssueAuthRequest
        {
            public Auth auth { get; set; }
            public string product { get; set; }
            public string releasename { get; set; }
            public string keywords { get; set; }   
        }

        public class KnowledgeBaseIssueResponse
        {
            public int issueId { get; set; }
            public string description { get; set; }
            public string workaround { get; set; }
            public int foundInWhichRelease { get; set; }
            public string foundInWhichReleaseName { get; set; }
            /// <summary>
            /// "fixed" is a C# keyword, so the JSON key "fixed" is mapped onto fixedProperty.
            /// </summary>
            [JsonProperty(PropertyName = "fixed")]
            public bool fixedProperty { get; set; }
            public string fixedInWhichReleaseName { get; set; }
            /// <summary>
            /// The fixed-in release id is a string here, while foundInWhichRelease is an int, so
            /// that JSON value must be a number.
            /// </summary>
            public string fixedInWhichRelease { get; set; }
            public string products { get; set; }
            public string productNames { get; set; }
        }


        public class RMAProductInformation
        {
            public string serialNumber { get; set; }
            public string partNumber { get; set; }
            public int symptom { get; set; }
            public string softwareVersion { get; set; }
            public string faultDescription { get; set; }
            [DefaultValue("")]
            public string productDescription { get; set; }
            [DefaultValue("")]
            public string dvrGeneration { get; set; }
            [DefaultValue("")]
            public string warrantyStatus { get; set; }
            [DefaultValue("")]
            public string warrantyExpiry { get; set; }
            [DefaultValue("")]
            public string rmaServiceLevel { get; set; }
            [DefaultValue("")]
            public string customerReferenceNum { get; set; }
        }


        public class RMAShippingDetailsShipToAddress
        {
            public string shipToStreet { get; set; }
            public string shipToCity { get; set; }
            public string shipToZip { get; set; }
            public string shipToProvince { get; set; }
            public string shipToCountry { get; set; }
        }

        public class RMAShippingDetails
        {
            public string firstName { get; set; }
            public string lastName { get; set; }
            public string contactType { get; set; }
            public string company { get; set; }
            public string phone { get; set; }
            public string email { get; set; }
            [DefaultValue("")]
            public string trainingRef { get; set; }
            [DefaultValue("")]
            public string sapid { get; set; }
            public RMAShippingDetailsShipToAddress shipToAddress { get; set; }
            [DefaultValue("")]
            public string message { get; set; }
        }

        /// <summary>
        /// Nests into {"shippingDetails": {..., "shipToAddress": {...}}, "productInformation":
        /// {...}, "auth": {...}}.
        /// </summary>
        public class RMACreate
        {
            public RMAShippingDetails shippingDetails { get; set; }
            public RMAProductInformation productInformation { get; set; }
            public Auth auth { get; set; }
        }


        /// <summary>
        /// Both fields default to "" under Populate handling, so a missing rmaNumber reads as an
        /// empty string rather than null.
        /// </summary>
        public class RMAResponse
        {
            [DefaultValue("")]
            public string message { get; set; }
            [DefaultValue("")]
            public string rmaNumber { get; set; }
        }
    }
}
