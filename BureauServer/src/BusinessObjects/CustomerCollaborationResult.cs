/*
 * Holds online customers keyed by Guid, each with its own Guid-keyed services, and finds one
 * service by customer and service key, answering null when either key is missing or unmatched.
 */
using System;
using System.Collections.Generic;

namespace BureauServer.BusinessObjects {
	public class CustomerCollaborationResult {
		public Dictionary<Guid, OnlineCustomer> OnlineCustomers;

		public CustomerCollaborationResult() {
			this.OnlineCustomers = new Dictionary<Guid, OnlineCustomer>();
		}
		
		public OnlineService GetService (Guid? onlineCustomerGuid, Guid? onlineServiceGuid) {
			if (onlineCustomerGuid.HasValue && onlineServiceGuid.HasValue) {
				OnlineCustomer oc = new OnlineCustomer();
				OnlineService os = new OnlineService();
				// The && skips the service lookup when the customer is not found, and a known
				// customer without that service Guid also yields null.
				if (OnlineCustomers.TryGetValue(onlineCustomerGuid.Value, out oc) && oc.OnlineServices.TryGetValue(onlineServiceGuid.Value, out os)) {
					return os;
				}
			}
			return null;
		}
		
		public class OnlineService {
			public Guid ServiceGuid { get; set; }
			public string Message { get; set; }
			public string ToolTip { get; set; }
			
			public OnlineService() {
			}
		}
		
		public class OnlineCustomer {
			public OnlineCustomer() {
				// Starts empty, so a new customer holds no services.
				this.OnlineServices = new Dictionary<Guid, OnlineService>();
			}
			
			public Guid CustomerGuid { get; set; }
			public Dictionary<Guid, OnlineService> OnlineServices { get; set; }
		}
	}
}
