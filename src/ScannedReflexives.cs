namespace Halos_Bane
{
    /// <summary>
    /// One reflexive found by the tag scanner, with the values that the later passes fill in
    /// </summary>
    public struct ScannedReflexives
    {
        /// <summary>
        /// path of the tag that holds the pointer, and of the tag that the pointer lands in
        /// </summary>
        public string startingTag;
        public string endingTag;
        public int reflexivesChunkCount;
        public int reflexivesOffset;
        public int reflexivesOffsetInTag;
        public int reflexivesTranslatedOffset;
        public int reflexivesTranslatedOffsetInTag;
        public int reflexivesStartingTagIndexIndexer;
        public int reflexivesEndingTagIndexIndexer;
        public int reflexivesInterflexiveTester;
        public int reflexivesEndingOffset;
        public int reflexivesEndingOffsetInTag;
        public int reflexivesParentTranslatedOffset;
        public int reflexivesParentTranslatedOffsetInTag;
        public int reflexivesParentOffset;
        public int reflexivesParentOffsetInTag;
        public float reflexivesChunkSize;
        public float reflexivesNestedOffset;
    }
}
