/*
 * Display row for one offline sale in the pending list. Every field except TransactionDate holds
 * text already formatted by PendingTransactionViewModel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DataModel;
using System;

namespace Ui.Kiosk
{
    public class PendingTransaction : ObservableObject
    {
        public DateTime TransactionDate { get; set; }
        public string TransactionAmount { get; set; }
        public string TransactionID { get; set; }
        public string TransactionResult { get; set; }
        public string CardSwipeData { get; set; }
        public string NumberOfAttempts { get; set; }
        public string PaymentType { get; set; }
    }
}
