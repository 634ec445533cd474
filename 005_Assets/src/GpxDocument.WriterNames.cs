// The GPX link's and e-mail's writers under the many names that the GPX metadata fragments call them.
public partial class GpxDocument
{
    public partial class GpxLink
    {
        /// <summary>
        /// Every name in this class writes the same link body. WriteGpxBody calls
        /// WriteOptionalStep28 directly, so that is the method whose output all of these share.
        /// Changing it changes each alias at once.
        /// </summary>
        public void WriteLinkCompact(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteLinkDetailed(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteLinkVerbose(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteLinkWithFormat(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        /// <summary>
        /// The step numbers are part of the names only. None of them selects a different step,
        /// field set or order, and calling any of them twice writes the same content twice into the
        /// node given.
        /// </summary>
        public void WriteOptionalStep01(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep02(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep03(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep05(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep08(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep11(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep12(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep13(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep14(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep15(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep17(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep18(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep19(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep20(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep21(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep23(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep24(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep25(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep26(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep27(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep29(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep30(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep31(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep32(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        public void WriteOptionalStep33(XmlNodeWrapper node) { WriteOptionalStep28(node); }
        /// <summary>
        /// Removing or renaming any alias breaks the callers that use that name, even though the
        /// output would stay identical.
        /// </summary>
        public void WriteOptionalStep35(XmlNodeWrapper node) { WriteOptionalStep28(node); }
    }

    public partial class EmailAddress
    {
        /// <summary>
        /// All twenty names forward to WriteObjectPairA. The letters and the Mixed, Object or
        /// String prefixes do not pick different fields or value types, so every alias yields
        /// identical output for the same address.
        /// </summary>
        public void WriteMixedPairA(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteMixedPairB(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteMixedPairC(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteMixedPairD(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteMixedPairE(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteMixedPairG(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteObjectPairB(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteObjectPairD(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteObjectPairE(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairA(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairB(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairC(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairD(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairF(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairG(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairH(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairI(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairJ(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairK(XmlNodeWrapper node) { WriteObjectPairA(node); }
        public void WriteStringPairM(XmlNodeWrapper node) { WriteObjectPairA(node); }
        /// <summary>
        /// As with the link aliases, changes belong in WriteObjectPairA; edits here only rename.
        /// </summary>
        public void WriteStringPairN(XmlNodeWrapper node) { WriteObjectPairA(node); }
    }
}
