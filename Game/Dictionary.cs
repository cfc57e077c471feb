public delegate void OnSaleDataRequestCompleteHandler(SaleDataRequest req);
