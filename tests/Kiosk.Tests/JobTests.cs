/*
 * Drives shopper and account jobs end to end through a KioskHarness. Each test fills a cart or
 * opens an account, brings up the activity involved, feeds a simulated device (barcode scanner,
 * card reader, bill validator or fingerprint scanner) and waits for the answering event. The
 * waiter, from Once, NextCheckout or NextAccountAnswer, is set up before the input that triggers
 * the answer, because the answer may come at once or on another thread; one test subscribes late
 * on purpose. Results are checked on the returned TransactionData and in the harness repository's
 * unposted sales, reloads and messages and its uncollected bills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DataModel;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Session;
using Ui.Kiosk;
using Xunit;
using static Kiosk.Tests.KioskHarness;

namespace Kiosk.Tests
{
    // One test per shopper and account job of gaps/jobs.md, through the activities as the view models drive them.
    public class JobTests
    {
        private static CardData Card(string track)
        {
            // Uses the same string for the raw and the masked track 2.
            return new CardData { Track2 = track, Track2Masked = track };
        }

        [Fact]
        public void J6_AnUnpaidCartTimesOut_AndIsEmptied()
        {
            // A short tick and a ten-tick timeout make the session time out while the test waits,
            // with the unpaid cart still in place.
            using (var kiosk = new KioskHarness(sessionTickMilliseconds: 10, sessionTimeoutTicks: 10))
            {
                kiosk.FillCart(2.00M);
                // Subscribed before the checkout activity comes up, so a timeout that follows soon
                // after cannot be missed.
                var timedOut = Once(h => kiosk.Session.SessionTimeout += h);
                var checkout = kiosk.Activity<ICheckoutActivity>(true);

                Wait(timedOut);
                // The timeout empties the cart, completes the checkout activity and hands the
                // focus back to the idle activity.
                Assert.Empty(kiosk.Cart.ShoppingCart);
                Assert.True(checkout.IsCompleted);
                Assert.True(kiosk.Activity<IIdleActivity>().IsFocused);
            }
        }

        [Fact]
        public void J7_ACartIsPaidByCardSwipe()
        {
            using (var kiosk = new KioskHarness())
            {
                kiosk.FillCart(4.00M, 2.50M);
                kiosk.Activity<ICheckoutActivity>(true);
                // Taken before the swipe so the approval the swipe produces is caught.
                var paid = kiosk.NextCheckout();

                kiosk.CardReader.ManualCreditPayment(Card(GoodCard));

                var transaction = Wait(paid);
                Assert.Equal(CreditHandlerTransactionStatus.Approved, transaction.Status);
                var sale = Assert.Single(kiosk.Repository.GetUnpostedSales());
                Assert.Equal(PaymentTypes.CreditCard, sale.PaymentTypeId);
                // The grand total is the sum of both items, 4.00 + 2.50 = 6.50, booked as one
                // credit card sale of two items.
                Assert.Equal(6.50M, sale.GrandTotal);
                Assert.Equal(2, sale.SaleItems.Count);
                Assert.Empty(kiosk.Cart.ShoppingCart);

                // A free cart: CheckoutViewModel checks out at once, with no card
                kiosk.FillCart(0.00M);
                // Taken before Checkout because, with nothing to pay, the approval can come during
                // the call itself.
                var free = kiosk.NextCheckout();
                kiosk.Activity<ICheckoutActivity>(true).Checkout();
                Assert.Equal(CreditHandlerTransactionStatus.Approved, Wait(free).Status);
            }
        }

        [Fact]
        public void J8_ACartIsPaidByStoredValueBarcode_AndDeclinedForInsufficientFunds()
        {
            using (var kiosk = new KioskHarness())
            {
                kiosk.FillCart(4.00M);
                kiosk.Activity<ICheckoutActivity>(true);
                var declined = kiosk.NextCheckout();
                // SV2001 holds 1.00, below the 4.00 cart, so the purchase comes back Canceled with
                // InsufficientFunds set and the balance untouched at 1.00.
                kiosk.Scanner.ScanBarcode("SV2001");

                var refused = Wait(declined);
                Assert.Equal(CreditHandlerTransactionStatus.Canceled, refused.Status);
                Assert.True(refused.InsufficientFunds);
                Assert.Equal(1.00M, refused.StoredValueInfo.Balance);

                kiosk.FillCart(4.00M);
                kiosk.Activity<ICheckoutActivity>(true);
                var paid = kiosk.NextCheckout();
                // SV1001 holds 20.00, so a 4.00 cart is approved and leaves 16.00.
                kiosk.Scanner.ScanBarcode("SV1001");

                var approved = Wait(paid);
                Assert.Equal(CreditHandlerTransactionStatus.Approved, approved.Status);
                Assert.Equal(16.00M, approved.StoredValueInfo.Balance);
                // Single shows the declined attempt booked no sale.
                Assert.Equal(PaymentTypes.StoredValueCard, Assert.Single(kiosk.Repository.GetUnpostedSales()).PaymentTypeId);

                // The processor offline: CheckoutProcessingStoredValueViewModel books the sale against the last known balance
                kiosk.Configuration.SaveToDB(SettingNames.CREDITHANDLER_DEMO_OFFLINE, "true");
                // With the demo processor set offline and offline sales allowed, the scan comes
                // back unanswered and the test itself runs the offline purchase.
                kiosk.Configuration.SaveToDB(SettingNames.CREDITHANDLER_OFFLINEENABLED, "true");
                kiosk.FillCart(4.00M);
                kiosk.Activity<ICheckoutActivity>(true);
                var unanswered = kiosk.NextCheckout();
                kiosk.Scanner.ScanBarcode("SV1001");
                var offline = Wait(unanswered);
                // PurchaseOffline takes the 4.00 cart from the last known 16.00, leaving 12.00,
                // and gives the transaction an ID starting with OFFLINE-.
                Assert.True(kiosk.CreditHandler.CanRunOffline(offline) && kiosk.CreditHandler.PurchaseOffline(offline));
                Assert.Equal(12.00M, offline.StoredValueInfo.Balance);
                Assert.StartsWith("OFFLINE-", offline.TransactionId);
                // Index 1 is the offline sale, after the one approved sale earlier in this test.
                Assert.Equal(offline.TransactionId, kiosk.Repository.GetUnpostedSales()[1].TransactionId);
            }
        }

        [Fact]
        public void J9_ACartIsPaidBySigningInAtCheckout()
        {
            using (var kiosk = new KioskHarness())
            {
                kiosk.FillCart(3.00M);
                kiosk.Activity<ICheckoutActivity>(true);

                // LogInAccountViewModel (isCheckout) -> StoredValueManageProcessingViewModel: LoginAccountForCheckout
                var refused = kiosk.NextAccountAnswer();
                kiosk.Activity<IStoredValueActivity>(true).AccountSearch(new AccountInfo
                {
                    SearchEntry = "ann@example.com", PinNumber = "999999", StoredValueTransactionType = StoredValueTransactionType.CheckoutMyAccount
                }, true);
                // A wrong PIN at checkout sign-in is refused with RegistrationFailure.
                Assert.Equal("RegistrationFailure", Wait(refused).Event);

                var login = kiosk.NextAccountAnswer();
                kiosk.Activity<IStoredValueActivity>(true).AccountSearch(new AccountInfo
                {
                    SearchEntry = "ann@example.com", PinNumber = "123456", StoredValueTransactionType = StoredValueTransactionType.CheckoutMyAccount
                }, true);
                // The answer pairs the event name with the transaction; a successful sign-in turns
                // CheckoutMyAccount into LoginAccountForCheckout, and that transaction is what
                // CheckOutWithLogin takes below.
                var (answer, account) = Wait(login);
                Assert.Equal("GetInfoSuccess", answer);
                Assert.Equal(StoredValueTransactionType.LoginAccountForCheckout, account.StoredValueInfo.StoredValueTransactionType);

                // CheckoutProcessingStoredValueViewModel (isCheckOutWithStoredValueLogin): a listener that comes later, from
                // another thread; the checkout waits for it before it submits
                var checkout = kiosk.Activity<ICheckoutActivity>(true);
                // RunContinuationsAsynchronously keeps the waiting test from running inline on
                // whichever thread raises CheckoutSuccess.
                var late = new TaskCompletionSource<TransactionData>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The listener subscribes 300 ms later from a pool thread while CheckOutWithLogin
                // is already under way; the approval reaching it shows the checkout held its
                // submit until a listener existed.
                Task.Run(() => { Thread.Sleep(300); checkout.CheckoutSuccess += (s, e) => late.TrySetResult(e); });
                checkout.CheckOutWithLogin(account);

                var transaction = Wait(late.Task);
                Assert.Equal(CreditHandlerTransactionStatus.Approved, transaction.Status);
                // 20.00 less the 3.00 cart leaves 17.00.
                Assert.Equal(17.00M, transaction.StoredValueInfo.Balance);
                Assert.Equal(PaymentTypes.StoredValueCard, Assert.Single(kiosk.Repository.GetUnpostedSales()).PaymentTypeId);

                // The view model listens as it loads, then checks out: no wait
                kiosk.FillCart(1.00M);
                checkout = kiosk.Activity<ICheckoutActivity>(true);
                var paid = Once<TransactionData>(h => checkout.CheckoutSuccess += h);
                var started = Stopwatch.StartNew();
                checkout.CheckOutWithLogin(account);
                // With a listener already in place the call returns within 5 seconds, showing no
                // wait for a listener; the 1.00 cart then takes the balance from 17.00 to 16.00.
                Assert.True(started.Elapsed < TimeSpan.FromSeconds(5));
                Assert.Equal(16.00M, Wait(paid).StoredValueInfo.Balance);
            }
        }

        [Fact]
        public void J10_ACartIsPaidWithCash_AndTheChangeIsKeptAsCredit()
        {
            using (var kiosk = new KioskHarness())
            {
                // Tiered pricing: cash pays 3% less than the card price of 10.00
                kiosk.Configuration.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, "Discount");
                // Discount at 3 percent makes the cash price 10.00 - 0.30 = 9.70, the grand total
                // asserted below.
                kiosk.Configuration.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGPERCENT, "3");
                kiosk.FillCart(10.00M);
                var checkout = kiosk.Activity<ICheckoutActivity>(true);

                // CheckoutViewModel.CashCheckout, then CashCheckoutViewModel
                var cash = kiosk.Activity<ICashCheckoutActivity>(true);
                // The cash activity takes over the checkout's transaction before the checkout
                // activity is completed.
                cash.BeginTransaction(checkout.Transaction);
                kiosk.Session.Complete(checkout, null);
                // BillInserted is subscribed before acceptance is turned on and the bill is fed,
                // so the insertion cannot be missed.
                var inserted = Once<TransactionData>(h => cash.BillInserted += h);
                cash.EnableAcceptance();
                kiosk.Bills.CashPayment("20");
                Wait(inserted);
                // The whole 20 bill counts as available credit before checkout.
                Assert.Equal(20M, cash.GetAvailableCredit());
                // Acceptance is turned off before checkout so no further bill can change the
                // credit.
                cash.DisableAcceptance();

                var success = Once<TransactionData>(h => cash.CheckoutSuccess += h);
                cash.Checkout();

                Assert.Equal(CreditHandlerTransactionStatus.Approved, Wait(success).Status);
                // The change, 20.00 - 9.70 = 10.30, stays as credit on the UCB.
                Assert.Equal(10.30M, kiosk.Ucb.Credit);
                var sale = Assert.Single(kiosk.Repository.GetUnpostedSales());
                Assert.Equal(PaymentTypes.Cash, sale.PaymentTypeId);
                Assert.Equal(9.70M, sale.GrandTotal);
                // The inserted bill is recorded as exactly one uncollected bill of 20.
                Assert.Equal(20M, Assert.Single(kiosk.Repository.GetUncollectedBills()).Denomination);
            }
        }

        [Fact]
        public void J10_ACashCheckoutThatTimesOutIsCanceled()
        {
            using (var kiosk = new KioskHarness())
            {
                kiosk.FillCart(7.50M);
                var checkout = kiosk.Activity<ICheckoutActivity>(true);
                var cash = kiosk.Activity<ICashCheckoutActivity>(true);
                cash.BeginTransaction(checkout.Transaction);
                var failed = Once<TransactionData>(h => cash.CheckoutFailed += h);

                // CashCheckoutViewModel, when its dialog times out
                cash.SetTransactionTimedOut();

                // The time-out fails the checkout as Canceled, books no sale and completes the
                // cash activity.
                Assert.Equal(CreditHandlerTransactionStatus.Canceled, Wait(failed).Status);
                Assert.Empty(kiosk.Repository.GetUnpostedSales());
                Assert.True(cash.IsCompleted);
            }
        }

        [Fact]
        public void J14_AnAccountBarcodeAtTheIdleScreenOpensTheAccount()
        {
            using (var kiosk = new KioskHarness())
            {
                // An unknown finger: the lookup fails and the home screen gets the focus back
                var lookupFailed = Once<string>(h => kiosk.Session.SessionActivityDetected += (s, message) => { if (message.Contains("Fingerprint Lookup Failed")) h(s, message); });
                kiosk.Fingers.ScanFingerprint("nobody's finger");
                Wait(lookupFailed);
                // The focus is polled for up to 5 seconds, since it is checked after the failure
                // message and need not have moved back by the time that message is raised.
                Assert.True(SpinWait.SpinUntil(() => kiosk.Activity<IIdleActivity>().IsFocused && !kiosk.Activity<IStoredValueActivity>().IsFocused, 5000));

                var answer = kiosk.NextAccountAnswer();
                // At the idle screen a stored-value barcode opens the account: SV1001 is account
                // DA100001 holding 20.00.
                kiosk.Scanner.ScanBarcode("SV1001");

                var (name, transaction) = Wait(answer);
                Assert.Equal("GetInfoSuccess", name);
                var account = kiosk.Activity<IStoredValueActivity>();
                Assert.True(account.IsFocused);
                // The account activity holds the very transaction object the answer carried.
                Assert.Same(transaction, account.Transaction);
                Assert.Equal("DA100001", account.Transaction.StoredValueInfo.AccountId);
                Assert.Equal(20.00M, account.Transaction.StoredValueInfo.Balance);
            }
        }

        [Fact]
        public void J15_SigningInWithEmailOrPhoneAndPin_RefusesAWrongPin()
        {
            using (var kiosk = new KioskHarness())
            {
                var account = kiosk.Activity<IStoredValueActivity>(true);

                var refused = kiosk.NextAccountAnswer();
                // A phone number serves as the search entry; the wrong PIN gives
                // RegistrationFailure and the demo client's result message 403.
                account.AccountSearch(new AccountInfo { SearchEntry = "(555)123-4567", PinNumber = "999999", StoredValueTransactionType = StoredValueTransactionType.Credit }, true);
                Assert.Equal("RegistrationFailure", Wait(refused).Event);
                Assert.Equal("403", ((Demo)kiosk.CreditHandler.Client).ResultMessage);

                var signedIn = kiosk.NextAccountAnswer();
                account.AccountSearch(new AccountInfo { SearchEntry = "ann@example.com", PinNumber = "123456", StoredValueTransactionType = StoredValueTransactionType.Credit }, true);
                Assert.Equal("GetInfoSuccess", Wait(signedIn).Event);
                Assert.Equal("DA100001", account.Transaction.StoredValueInfo.AccountId);
                Assert.Equal(20.00M, account.Transaction.StoredValueInfo.Balance);

                // The activity completed (a session timeout) while a search is pending: the answer comes to no one
                kiosk.Configuration.SaveToDB(SettingNames.CREDITHANDLER_RESPONSEDELAYMILLISECONDS, "300");
                account.AccountSearch(new AccountInfo { SearchEntry = "ann@example.com", PinNumber = "123456", StoredValueTransactionType = StoredValueTransactionType.Credit }, true);
                // Read right after AccountSearch, so this is the transaction of the pending
                // search.
                var pending = account.Transaction;
                var pendingAnswered = Once(h => pending.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TransactionData.Status)) h(s, EventArgs.Empty); });
                kiosk.Session.Complete(account);
                // Waiting on the Status change shows the delayed answer still lands on the
                // transaction after its activity is gone.
                Wait(pendingAnswered);
            }
        }

        [Fact]
        public void J16_AnUnknownBarcodeRegistersANewAccount()
        {
            using (var kiosk = new KioskHarness())
            {
                var account = kiosk.Activity<IStoredValueActivity>(true);
                var unknown = kiosk.NextAccountAnswer();
                // SV3003 is not on file, so the lookup fails and the transaction is marked
                // NewAccount.
                kiosk.Scanner.ScanBarcode("SV3003");

                var (failure, lookup) = Wait(unknown);
                Assert.EndsWith("Failure", failure);
                Assert.Equal(StoredValueTransactionType.NewAccount, lookup.StoredValueInfo.StoredValueTransactionType);

                // NewAccountRegistrationViewModel.Register with BarcodeNumber = the failed lookup's Barcode
                var registered = kiosk.NextAccountAnswer();
                // The failed lookup's Barcode becomes the new account's AccountId, which ties the
                // scanned card to the registration.
                account.Register(new AccountInfo
                {
                    FirstName = "Cy", LastName = "Doe", Email = "cy@example.com", PhoneNumber = "5550001111", PinNumber = "246810",
                    AccountId = lookup.Barcode, StoredValueTransactionType = StoredValueTransactionType.NewRegister
                }, true);
                var (success, registration) = Wait(registered);
                Assert.Equal("RegistrationSuccess", success);
                Assert.Equal("Cy", registration.StoredValueInfo.FirstName);

                // SV3003 now opens the account just registered.
                Assert.Equal(registration.StoredValueInfo.AccountId, kiosk.OpenAccount("SV3003").StoredValueInfo.AccountId);
            }
        }

        [Fact]
        public void J17_ACardIsLinkedToAnExistingAccount()
        {
            using (var kiosk = new KioskHarness())
            {
                var account = kiosk.Activity<IStoredValueActivity>(true);

                // The registration of a new card with the e-mail of an account asks for that account's PIN
                var existing = kiosk.NextAccountAnswer();
                // The e-mail belongs to an existing account, so the registration answers
                // GetInfoFailure and marks the transaction ExistingAccount.
                account.Register(new AccountInfo
                {
                    FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", PhoneNumber = "5550002222", PinNumber = "111111",
                    AccountId = "SV4004", StoredValueTransactionType = StoredValueTransactionType.NewRegister
                }, true);
                var (failure, found) = Wait(existing);
                Assert.Equal("GetInfoFailure", failure);
                Assert.Equal(StoredValueTransactionType.ExistingAccount, found.StoredValueInfo.StoredValueTransactionType);

                // StoredValueManageProcessingViewModel, then StoredValueExistingAccountViewModel.Register: the account's PIN is
                // not given out, the typed one goes with the link, which refuses a wrong one
                Assert.Null(found.StoredValueInfo.PinNumber);
                // The new card's barcode is copied into the info so the link carries it, and the
                // PIN the shopper types fills the withheld one.
                found.StoredValueInfo.Barcode = found.Barcode;
                found.StoredValueInfo.PinNumber = "999999";
                found.StoredValueInfo.StoredValueTransactionType = StoredValueTransactionType.AddExistingAccount;
                var wrongPin = kiosk.NextAccountAnswer();
                // The wrong PIN is refused; the same info with the right PIN then links the card.
                account.AccountSearch(found.StoredValueInfo, false);
                Assert.Equal("GetInfoFailure", Wait(wrongPin).Event);
                found.StoredValueInfo.PinNumber = "123456";
                var linked = kiosk.NextAccountAnswer();
                account.AccountSearch(found.StoredValueInfo, false);
                Assert.Equal("GetInfoSuccess", Wait(linked).Event);

                kiosk.Session.Complete(account);
                // Once the activity is completed, SV4004 opens the existing account DA100001.
                Assert.Equal("DA100001", kiosk.OpenAccount("SV4004").StoredValueInfo.AccountId);
            }
        }

        [Fact]
        public void J18_AForgottenPinIsReplacedAndSent()
        {
            using (var kiosk = new KioskHarness())
            {
                var account = kiosk.Activity<IStoredValueActivity>(true);
                var recovered = kiosk.NextAccountAnswer();
                // A PIN recovery request goes out as ForgetPin and is answered with the
                // transaction type ForgotPin.
                account.RecoverPin(new AccountInfo { SearchEntry = "bob@example.com", StoredValueTransactionType = StoredValueTransactionType.ForgetPin });

                var (answer, transaction) = Wait(recovered);
                Assert.Equal("GetInfoSuccess", answer);
                Assert.Equal(StoredValueTransactionType.ForgotPin, transaction.StoredValueInfo.StoredValueTransactionType);
                // Exactly one unposted message goes to the account's address; the regex group
                // pulls the six-digit PIN out of its body.
                var message = Assert.Single(kiosk.Repository.GetUnpostedMessages(), m => m.Recipient == "bob@example.com");
                string pin = Regex.Match(message.Body, @"new PIN is (\d{6})").Groups[1].Value;

                var signedIn = kiosk.NextAccountAnswer();
                account.AccountSearch(new AccountInfo { SearchEntry = "bob@example.com", PinNumber = pin, StoredValueTransactionType = StoredValueTransactionType.Credit }, true);
                // The recovered PIN works for sign-in.
                Assert.Equal("GetInfoSuccess", Wait(signedIn).Event);
            }
        }

        [Fact]
        public void J19_TheProfileIsUpdated()
        {
            using (var kiosk = new KioskHarness())
            {
                kiosk.OpenAccount("SV1001");
                var account = kiosk.Activity<IStoredValueActivity>(true);

                // StoredValueAccountEditPINViewModel.Register: the PIN opens the account's details
                var info = account.Transaction.StoredValueInfo;
                // The right PIN on Register(info, false) opens the account's details before they
                // are edited.
                info.PinNumber = "123456";
                var details = kiosk.NextAccountAnswer();
                account.Register(info, false);
                Assert.Equal("GetInfoSuccess", Wait(details).Event);

                // NewAccountRegistrationViewModel.Register (isUpdatingInfo) on the activity's transaction, no new PIN typed
                var form = account.Transaction;
                form.StoredValueInfo.FirstName = "Annie";
                form.StoredValueInfo.Email = "annie@example.com";
                form.StoredValueInfo.PhoneNumber = "(555)123-4567";
                // An empty PIN means no new PIN was typed; the later sign-in with the old PIN
                // shows it is kept.
                form.StoredValueInfo.PinNumber = string.Empty;
                form.StoredValueInfo.isEmailChecked = true;
                form.StoredValueInfo.StoredValueTransactionType = StoredValueTransactionType.UpdateInformation;
                var updated = kiosk.NextAccountAnswer();
                account.UpdateInfo(form);

                var (answer, transaction) = Wait(updated);
                Assert.Equal("GetInfoSuccess", answer);
                Assert.Equal("Annie", transaction.StoredValueInfo.FirstName);
                Assert.True(transaction.StoredValueInfo.isEmailChecked);

                var signedIn = kiosk.NextAccountAnswer();
                // The changed e-mail with the unchanged PIN 123456 signs in.
                account.AccountSearch(new AccountInfo { SearchEntry = "annie@example.com", PinNumber = "123456", StoredValueTransactionType = StoredValueTransactionType.Credit }, true);
                Assert.Equal("GetInfoSuccess", Wait(signedIn).Event);
            }
        }

        [Fact]
        public void J20_CashIsAddedToAnAccount()
        {
            using (var kiosk = new KioskHarness())
            {
                var info = kiosk.OpenAccount("SV1001");

                // The screen left before any cash (as the session completes it on a timeout): nothing to save
                var left = kiosk.Activity<IStoredValueCashReloadActivity>(true);
                // Completing the reload screen before any bill is inserted saves no bill.
                left.Complete();
                Assert.Empty(kiosk.Repository.GetUncollectedBills());

                // AddCashViewModel.ViewLoaded
                var reload = kiosk.Activity<IStoredValueCashReloadActivity>(true);
                // The reload works on the opened account's transaction, balance 20.00.
                reload.SetInfoTransaction(info);
                var inserted = Once<TransactionData>(h => reload.BillInserted += h);
                reload.Reload();
                kiosk.Bills.CashPayment("5");
                // The inserted 5 is added at once: 20.00 + 5.00 = 25.00.
                Assert.Equal(25.00M, Wait(inserted).StoredValueInfo.Balance);

                // AddCashViewModel.Done, AddCashProcessingViewModel: on success the account is read again
                var success = Once<TransactionData>(h => reload.CashReloadSuccess += h);
                reload.EndReload();
                Wait(success);
                var refreshed = kiosk.NextAccountAnswer();
                // GetInfo(true) reads the account again, as the processing view model does on
                // success.
                kiosk.Activity<IStoredValueActivity>(true).GetInfo(true);

                Assert.Equal(25.00M, Wait(refreshed).Transaction.StoredValueInfo.Balance);
                // Exactly one unposted cash reload of 5.00 is saved against DA100001.
                var saved = Assert.Single(kiosk.Repository.GetUnpostedReloads());
                Assert.Equal(5.00M, saved.Amount);
                Assert.Equal(TransactionMethod.Cash, saved.TransactionMethod);
                Assert.Equal("DA100001", saved.AccountId);
            }
        }

        [Fact]
        public void J21_CreditIsAddedToAnAccountByCard()
        {
            using (var kiosk = new KioskHarness())
            {
                var info = kiosk.OpenAccount("SV1001");

                // AddCreditViewModel.AddCredit(10), AddCreditPresentCardViewModel.ViewLoaded
                var reload = kiosk.Activity<IStoredValueCreditReloadActivity>(true);
                reload.SetInfoTransaction(info);
                // The amount is set before the swipe; ValidMsrSwipe confirms the card was taken.
                reload.SetReloadAmount(10M);
                var swiped = Once(h => reload.ValidMsrSwipe += h);
                kiosk.CardReader.ManualCreditPayment(Card(GoodCard));
                Wait(swiped);

                // AddCreditProcessingViewModel.ViewLoaded
                var success = Once<TransactionData>(h => reload.CreditReloadSuccess += h);
                reload.Reload();

                // 20.00 + 10.00 = 30.00, with one card reload of 10.00 saved.
                Assert.Equal(30.00M, Wait(success).StoredValueInfo.Balance);
                var saved = Assert.Single(kiosk.Repository.GetUnpostedReloads());
                Assert.Equal(10.00M, saved.Amount);
                Assert.Equal(TransactionMethod.Card, saved.TransactionMethod);
            }
        }

        [Fact]
        public void J22_APromoCodeIsRedeemed_AndAnUnknownCodeRefused()
        {
            using (var kiosk = new KioskHarness())
            {
                var info = kiosk.OpenAccount("SV1001");

                // RedeemPromoCodeViewModel: a scanned code is redeemed at once
                var redeem = kiosk.Activity<IStoredValueRedeemPromoActivity>(true);
                redeem.SetInfoTransaction(info);
                var failure = Once<TransactionData>(h => redeem.RedeemPromoFailure += h);
                // An unknown code fails with the result text Unknown promotion code.
                redeem.Redeem("NOSUCHCODE");
                Assert.Equal("Unknown promotion code", Wait(failure).TransactionResult);

                // The test plays the view model's part: every scanned code is redeemed at once.
                redeem.BarcodeScanned += (s, code) => redeem.Redeem(code);
                var success = Once<TransactionData>(h => redeem.RedeemPromoSuccess += h);
                kiosk.Scanner.ScanBarcode("WELCOME5");

                var redeemed = Wait(success);
                // The redeemed credit comes back as text in the Redeemed_Credit attribute; 20.00 +
                // 5.00 = 25.00.
                Assert.Equal("5.00", redeemed.StoredValueInfo.Attributes["Redeemed_Credit"]);
                Assert.Equal(25.00M, redeemed.StoredValueInfo.Balance);

                // RedeemPromoCodeSuccessViewModel focuses the account; once it closes, the home screen has the focus
                Assert.True(redeem.IsCompleted);
                kiosk.Session.Complete(kiosk.Activity<IStoredValueActivity>(true));
                Assert.True(kiosk.Activity<IIdleActivity>().IsFocused);
            }
        }

        [Fact]
        public void J23_AFingerprintIsRegistered_IdentifiesTheAccount_AndIsUnlinked()
        {
            using (var kiosk = new KioskHarness())
            {
                var info = kiosk.OpenAccount("SV1001");

                // Scans that do not agree: the registration fails and ends, handing the focus back
                var refused = kiosk.Activity<IStoredValueFingerprintRegistrationActivity>(true);
                refused.SetInfoTransaction(info);
                var failed = Once<string>(h => refused.FingerprintRegistrationFailure += h);
                // An empty list of scans cannot agree, so the registration fails, completes and
                // gives up the focus.
                refused.RegisterFingerprint(new List<FingerprintData>(), string.Empty);
                Wait(failed);
                Assert.True(refused.IsCompleted && !refused.IsFocused);

                // FingerprintRegistrationViewModel: four scans of one finger while the registration activity has the focus
                var enrollment = new List<FingerprintData>();
                var four = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The lock keeps the list and its count consistent if scans are raised on more
                // than one thread; TrySetResult completes the task once, when the fourth scan
                // arrives.
                EventHandler<FingerprintData> collect = (s, e) => { lock (enrollment) { enrollment.Add(e); if (enrollment.Count == 4) four.TrySetResult(true); } };
                kiosk.Fingers.FingerprintScanned += collect;
                var registration = kiosk.Activity<IStoredValueFingerprintRegistrationActivity>(true);
                for (int i = 0; i < 4; i++)
                {
                    kiosk.Fingers.ScanFingerprint("ann right index");
                }
                Wait(four.Task);
                // The collector is removed right after the fourth scan so later scans of the same
                // finger are not added.
                kiosk.Fingers.FingerprintScanned -= collect;

                // RegisterFingerprint, then FingerprintRegistrationProcessingViewModel: on success the token reopens the account
                registration.SetInfoTransaction(info);
                // The registration and the account activity both get the opened account's
                // transaction.
                kiosk.Activity<IStoredValueActivity>(true).SetTransaction(info);
                registration = kiosk.Activity<IStoredValueFingerprintRegistrationActivity>(true);
                // On success the test scans the registration transaction's Token as a barcode,
                // which reopens the account as the processing view model would.
                registration.FingerprintRegistrationSuccess += (s, e) => kiosk.Scanner.ScanBarcode(((StoredValueFingerprintRegistrationActivity)s).infoTransaction.Token);
                var reopened = kiosk.NextAccountAnswer();
                registration.RegisterFingerprint(enrollment, string.Empty);
                Assert.Equal("DA100001", Wait(reopened).Transaction.StoredValueInfo.AccountId);

                // Back at the idle screen the finger opens the account
                kiosk.Session.Complete(kiosk.Activity<IStoredValueActivity>());
                var identified = kiosk.NextAccountAnswer();
                // With the account completed and idle in front, the registered finger identifies
                // DA100001 with TransactionMethod Fingerprint.
                kiosk.Fingers.ScanFingerprint("ann right index");
                var (answer, byFinger) = Wait(identified);
                Assert.Equal("GetInfoSuccess", answer);
                Assert.Equal(TransactionMethod.Fingerprint, byFinger.TransactionMethod);
                Assert.Equal("DA100001", byFinger.StoredValueInfo.AccountId);

                // UserAccountViewModel.UnregisterFingerprint, then the processing view model ends the account session
                var unlinked = Once(h => registration.FingerprintRegistrationSuccess += h);
                kiosk.Activity<IStoredValueFingerprintRegistrationActivity>(true).SetInfoTransaction(byFinger);
                registration.UnregisterFingerprint();
                Wait(unlinked);
                kiosk.Session.Complete(kiosk.Activity<IStoredValueActivity>(true), null);
                // After the unlink no fingerprint is stored for DA100001, so the same finger now
                // fails its lookup.
                Assert.Null(kiosk.Fingerprints.GetAccountFingerprint("DA100001"));

                var lookupFailed = Once<string>(h => kiosk.Session.SessionActivityDetected += (s, message) => { if (message.Contains("Fingerprint Lookup Failed")) h(s, message); });
                kiosk.Fingers.ScanFingerprint("ann right index");
                Wait(lookupFailed);
            }
        }

        [Fact]
        public void J24_TheCardRegistrationTakesTheCardFromASwipe()
        {
            using (var kiosk = new KioskHarness())
            {
                // SVCSwipeCardViewModel, then SVCCardInfoViewModel: the card's prefix and last three digits, the middle typed in
                var registration = kiosk.Activity<ISVCRegistrationActivity>(true);
                var swiped = Once<string>(h => registration.CardSwiped += h);
                // A track 2 string: start sentinel ';', a 19-digit card number, the '=' separator,
                // further digits and the end sentinel '?'.
                kiosk.CardReader.ManualCreditPayment(Card(";6393123456789012345=2512?"));

                string track = Wait(swiped);
                // The prefix is the four characters after ';' and last3 the three before '='; here
                // ';' is at 0 and '=' at 20, giving 6393 and 345.
                string prefix = track.Substring(track.IndexOf(';') + 1, 4);
                string last3 = track.Substring(track.IndexOf('=') - 3, 3);
                var card = new SVCRegistration { CardNumberAuto = "123456789012", CSV = "123" };
                // The 12-digit middle and the 3-digit CSV both give 0 from Validate.
                Assert.Equal(0, card.Validate(nameof(SVCRegistration.CardNumberAuto)));
                Assert.Equal(0, card.Validate(nameof(SVCRegistration.CSV)));
                // Prefix, typed middle and last three rebuild the full number: 6393 + 123456789012
                // + 345.
                Assert.Equal("6393123456789012345", prefix + card.CardNumberAuto + last3);

                var credit = Once<string>(h => registration.CardSwiped += h);
                kiosk.CardReader.ManualCreditPayment(Card(GoodCard));
                // A swipe of the payment card yields an empty string on CardSwiped.
                Assert.Equal(string.Empty, Wait(credit));
            }
        }

        [Fact]
        public void J36_TheDeviceTestsReportAScan()
        {
            using (var kiosk = new KioskHarness())
            {
                var tests = kiosk.Activity<IDeviceTestsActivity>(true);
                var performed = Once<DeviceTestResult>(h => tests.TestPerformed += h);
                // While the device tests activity has the focus, a scan is reported as a barcode
                // scanner result that holds true and the scanned text.
                kiosk.Scanner.ScanBarcode("012345678905");

                var result = Wait(performed);
                Assert.Equal(typeof(IBarcodeScanner), result.DeviceType);
                Assert.Contains(true, result.Results);
                Assert.Contains("Scan Returned: 012345678905", result.Results);

                // The door sensor: the door state is reported with the temperatures
                var board = new DoorSensorBoard();
                var devices = new DeviceService();
                devices.AddDevice(board);
                devices.AddDevice(new MockBarcodeScanner());
                devices.AddDevice(new MockMagneticStripeReader());
                devices.AddDevice(new MockBillValidator());
                devices.AddDevice(new MockFingerprintScanner());
                // Built on the harness session but with these devices, and focused before the door
                // is opened.
                var doorTests = new DeviceTestsActivity(kiosk.Session, devices);
                doorTests.Focus();
                var door = Once<DeviceTestResult>(h => doorTests.TestPerformed += h);
                board.Open();
                // The first result entry is the door state OPENED.
                Assert.Equal("OPENED", Wait(door).Results[0]);
            }
        }

        // A sensor board whose door the test opens
        private class DoorSensorBoard : MockDevice, ISensorBoard
        {
            public event EventHandler DoorOpened;
            public event EventHandler DoorClosed;

            public Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> temperatures)
            {
                // Hands back the given dictionary unchanged, so no temperature readings are added.
                return temperatures;
            }

            public void Open()
            {
                // Raises DoorOpened with empty arguments; with no subscriber the null-conditional
                // call does nothing, and this class never raises DoorClosed.
                DoorOpened?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
