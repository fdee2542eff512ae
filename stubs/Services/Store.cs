// Stand-in for the app store's billing SDK: a catalogue built from PlatformSettings' purchase list; every purchase comes back unpaid and restore finds nothing. Only a test's own call (b_testPays) makes it pay.
using System;
using System.Collections.Generic;
using DG.Tweening;

namespace CN_PB {
    public enum PurchaseLimit { NoLimit, PerDay, PerLifeTime }

    public class ProductMetadata {
        public string localizedPriceString;
        public string localizedOrgPriceString;
    }

    public class Product {
        public string id;
        public ProductMetadata metadata = new ProductMetadata();
        public float f_orgPrice;
        public int timeUntilExpiry = -1;
        public PurchaseLimit purchaseLimit = PurchaseLimit.NoLimit;
        public bool noAd;
    }
}

public class IAPController {
    public class ExtraInfo {
        public float f_discount;
    }

    public static Action<InAppPurchaseInfo> OnPurchaseSuccess;
    public static Action OnFinishedInitialization;
    public static Action<string> OnPurchaseFailed;

    static IAPController instance;
    public bool b_inited;
    public bool b_testPays;
    public List<string> l_restoredPurchases = new List<string>();
    public List<string> l_requests = new List<string>();
    List<string> l_bought = new List<string>();
    Dictionary<string, CN_PB.Product> d_products = new Dictionary<string, CN_PB.Product>();

    public static IAPController GetInstance() {
        if (instance == null) {
            instance = new IAPController();
            instance.Init();
        }
        return instance;
    }

    void Init() {
        foreach (InAppPurchaseInfo info in PlatformSettings.currentPlatform.l_purchases) {
            CN_PB.Product p = new CN_PB.Product { id = info.productIdentifier };
            float price = (info.amount > 0 ? info.amount / 100f : 6f) * (1f - info.f_percent_off);
            p.metadata.localizedPriceString = "¥" + price;
            switch (info.ID) {
            case "bundle_newbie":
            case "bundle_theme_all":
                p.purchaseLimit = CN_PB.PurchaseLimit.PerLifeTime;
                break;
            case "bundle_daily":
                p.purchaseLimit = CN_PB.PurchaseLimit.PerDay;
                break;
            case "bundle_monthly":
                p.timeUntilExpiry = 30;
                break;
            }
            p.noAd = info.ID == "16" || info.ID == "bundle_theme_all" || info.ID == "bundle_monthly";
            d_products[info.ID] = p;
        }
        b_inited = true;
        DOTween.Sequence().AppendCallback(() => Ixnonia.Utils.Callback(OnFinishedInitialization));
    }

    public bool HasBoughtAnyIAP() {
        return l_bought.Count > 0;
    }

    public CN_PB.Product getProductByIAPID(string _id) {
        CN_PB.Product p;
        return _id != null && d_products.TryGetValue(_id, out p) ? p : null;
    }

    public CN_PB.Product getStoreKitProductByID(string _id) {
        return getProductByIAPID(_id);
    }

    public CN_PB.Product getStoreKitProduct(string _productIdentifier) {
        foreach (CN_PB.Product p in d_products.Values) if (p.id == _productIdentifier) return p;
        return null;
    }

    public ExtraInfo getExtraInfo(string _id) {
        InAppPurchaseInfo info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_id);
        return new ExtraInfo { f_discount = info != null ? info.f_percent_off : 0f };
    }

    /// <summary>
    /// Answers a frame later: unpaid, unless a test has set b_testPays.
    /// </summary>
    public void purchaseProduct(string _productIdentifier) {
        l_requests.Add(_productIdentifier);
        InAppPurchaseInfo info = PlatformSettings.currentPlatform.l_purchases.Find(x => x.productIdentifier == _productIdentifier);
        bool pays = b_testPays && info != null;
        DOTween.Sequence().AppendCallback(() => {
            if (pays) {
                l_bought.Add(_productIdentifier);
                Ixnonia.Utils.Callback(OnPurchaseSuccess, info);
            }
            else Ixnonia.Utils.Callback(OnPurchaseFailed, _productIdentifier);
        });
    }

    public void restoreCompletedTransactions(Action _ok, Action _fail) {
        l_restoredPurchases.Clear();
        DOTween.Sequence().AppendCallback(() => _ok());
    }
}

public class AppConfigController {
    static AppConfigController instance = new AppConfigController();

    public static AppConfigController GetInstance() {
        return instance;
    }

    /// <summary>
    /// Remote config: nothing is served here.
    /// </summary>
    public T getCustomData<T>(string _key) {
        return default(T);
    }
}
