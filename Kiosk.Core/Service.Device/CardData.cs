namespace Service.Device
{
    // One card swipe. Kept XML-serialisable: offline sales store a List<CardData> and read /ArrayOfCardData/CardData/Track2 back.
    public class CardData
    {
        public string KeySerialNumber { get; set; }
        public string KeyTransmissionBlock { get; set; }
        public string Track1 { get; set; }
        public string Track1Masked { get; set; }
        /// <summary>
        /// CardNumbers reads the PAN and expiry from here; Track2Masked is used only as the
        /// fallback for the PAN.
        /// </summary>
        public string Track2 { get; set; }
        public string Track2Masked { get; set; }
        public string Track3 { get; set; }
        public string Track3Masked { get; set; }
        public CardType CardType { get; set; }
    }
}
