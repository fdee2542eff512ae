/*
 * Game-side helpers between the settings, PlayerData and the store controller. MakePurchase is the
 * central path. Coin and MP-coin prices are debited from PlayerData and saved at once. Store
 * prices go through IAPController's global success and failure events, and Grant applies the
 * product's effect to PlayerData before the caller's success callback runs. CanShowBundle reads
 * the same bought-bundle records to decide whether an offer may appear.
 */
using System;
using CN_PB;

public static class GameUtils {
    public static TileType GetTileType(int _level) {
        // Levels below 1, zero and negatives included, are stone; 1 and above are buildings.
        return _level < 1 ? TileType.Stone : TileType.Building;
    }

    public static string DefaultSkin(string _cID) {
        // Replaces every 'c' in the ID, not only the first, then appends _1; for example c12 gives
        // s12_1.
        return _cID.Replace('c', 's') + "_1";
    }

    /// <summary>
    /// A bundle shows while the store has it and its purchase limit allows another buy.
    /// </summary>
    public static bool CanShowBundle(string _id) {
        Product p = IAPController.GetInstance().getProductByIAPID(_id);
        if (p == null) return false;
        PlayerData.BoughtIAPStatus s;
        // No record under the product's ID means it was never bought, so it can show.
        if (!PlayerData.Instance.boughtBundleIDs.TryGetValue(p.id, out s)) return true;
        // Compares the current time in Unix seconds (UTC) with the stored next-buy time; an exact
        // match counts as allowed.
        return Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now) >= s.nextCanBuyTime;
    }

    public static bool IsAffordable(PriceData _p) {
        switch (_p.type) {
        case PriceType.Coin: return PlayerData.Instance.i_coins >= _p.i_coin;
        case PriceType.MPCoin: return PlayerData.Instance.i_mpCoins >= _p.i_mpCoin;
        // Any other price type, the store one included, counts as affordable here.
        default: return true;
        }
    }

    /// <summary>
    /// Coins are paid at once. A store purchase shows Connecting until the store answers and, once it
    /// pays, grants what was bought before ok runs.
    /// </summary>
    public static void MakePurchase(PriceData _p, Action<PriceData, InAppPurchaseInfo> _ok, Action _fail = null, Action _cancel = null) {
        if (_p.type != PriceType.IAP) {
            if (!IsAffordable(_p)) {
                Ixnonia.Utils.Callback(_fail);
                return;
            }
            // IAP has already branched off above, so anything that is not Coin is paid in MP
            // coins. The debit happens before saving so the write holds the new balance.
            if (_p.type == PriceType.Coin) PlayerData.Instance.i_coins -= _p.i_coin;
            else PlayerData.Instance.i_mpCoins -= _p.i_mpCoin;
            PlayerData.SaveAndWrite();
            // Currency purchases pass null as the purchase info.
            _ok(_p, null);
            return;
        }
        InAppPurchaseInfo info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_p.s_iapID);
        UIController.Instance.AddViewOnTop(UIView.Connecting);
        // Both handlers are declared as null first so that each lambda can unsubscribe both of
        // them, itself included.
        Action<InAppPurchaseInfo> success = null;
        Action<string> failed = null;
        success = (__i) => {
            // The events are shared by all purchases, so replies for other products are ignored
            // and this handler stays subscribed until its own product answers.
            if (__i.productIdentifier != info.productIdentifier) return;
            IAPController.OnPurchaseSuccess -= success;
            IAPController.OnPurchaseFailed -= failed;
            UIController.Instance.RemoveAllViews(UIView.Connecting);
            // Grant runs before the save and before _ok, so the granted state is both written and
            // visible to the caller.
            Grant(__i.ID);
            PlayerData.SaveAndWrite();
            _ok(_p, __i);
        };
        failed = (__id) => {
            if (__id != info.productIdentifier) return;
            IAPController.OnPurchaseSuccess -= success;
            IAPController.OnPurchaseFailed -= failed;
            UIController.Instance.RemoveAllViews(UIView.Connecting);
            Ixnonia.Utils.Callback(_fail);
        };
        // The handlers are attached before the request is sent, so a reply raised during
        // purchaseProduct is still caught.
        IAPController.OnPurchaseSuccess += success;
        IAPController.OnPurchaseFailed += failed;
        IAPController.GetInstance().purchaseProduct(info.productIdentifier);
    }

    static void Grant(string _id) {
        PlayerData d = PlayerData.Instance;
        switch (_id) {
        case "bundle_newbie":
        case "bundle_daily":
        case "bundle_monthly":
        case "bundle_theme_all":
            d.unlockBundle(_id, false);
            break;
        case "bundle1": d.UnlockBundle1(); break;
        case "bundle2": d.UnlockBundle2(); break;
        case "bundle3": d.UnlockBundle3(); break;
        case "doubleGem": d.b_doubleGem = true; break;
        case "headstartBuilding": d.b_headstartBuilding = true; break;
        case "freeItemFiveTimes": d.b_freeItemFiveTimes_perDay = true; break;
        case "freeItemTwoTimesSale":
        case "freeItemTwoTimesUpgradeSale":
            d.b_freeItemTwoTimes_perDay = true;
            break;
        default:
            // Drops the six-character theme_ prefix and any _sale text, so theme_JP and
            // theme_JP_sale both unlock JP.
            if (_id.StartsWith("theme_")) d.UnlockTheme(_id.Substring(6).Replace("_sale", string.Empty));
            break;
        }
    }
}
