using System;
using System.Security;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#if UNITY_5 || UNITY_5_3_OR_NEWER
	using UnityEngine;
#endif

using MiniJSON;


public class GoogleTransaction {
	private string m_purchaseData = null;
	private string m_signature = null;
	private object m_rawData = null;
	private string m_orderId;
	private string m_productId;
	private string m_purchaseToken;

	public GoogleTransaction(string data, string sig) {
		this.PurchaseData = data;
		this.Signature = sig;
	}

	public string PurchaseData {
		get {
			return m_purchaseData;
		}
		set {
			this.m_purchaseData = value;
			try {
				if (this.m_purchaseData != null) {
					this.m_rawData = Json.Deserialize(this.m_purchaseData);
				}
			} catch (Exception e) {
				this.m_purchaseData = null;
				this.m_rawData = null;

				#if UNITY_5 || UNITY_5_3_OR_NEWER
				Debug.LogError ("Parsing Purchase Data Error: " + e.Message);
				#endif
			}
		
			// 从json data解析参数
			if (this.m_rawData != null) {
				Dictionary<string, object> dict = this.m_rawData as Dictionary<string, object>;
				if (dict != null) {
					this.m_orderId = dict["orderId"] as string;
					this.m_productId = dict["productId"] as string;
					this.m_purchaseToken = dict["purchaseToken"] as string;
				} else {
					this.m_orderId = null;
					this.m_productId = null;
					this.m_purchaseToken = null;
				}
				this.m_rawData = dict;
			}
		}
	}

	public string Signature {
		get {
			return m_signature;
		}
		set {
			this.m_signature = value;
		}
	}

	public object RawPurchaseData {
		get {
			return m_rawData;
		}
	}

	public string OrderId {
		get {
			return this.m_orderId;
		}
	}

	public string ProductId {
		get {
			return m_productId;
		}
	}

	public string PurchaseToken {
		get {
			return m_purchaseToken;
		}
	}
}
