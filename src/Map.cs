/*
 * Reads a map file's header, name table, class list and tag index into public fields, then finds
 * pointer fields inside tag data: a 16-bit count, a zero 16-bit word and a 32-bit value that, less
 * secondaryMagic, falls between indexOffset plus metaStart and fileSize. LoadHeader must run first
 * and metaTreeSelectedNodeIndex must be set, since every scan reads the tag offset and size arrays
 * it fills. TagLoader chains private steps over a list of ScannedReflexives entries: it follows
 * pointers into other tags, bounds each target block, sizes chunks, finds parents and keeps only
 * entries reachable from the selected tag, and SaveMeta writes such a list as a text table.
 * MetaScanner followed by calculateReflexiveInfo does a similar job for the selected tag alone,
 * filling parallel tagMeta lists that share indexes. Each reading method opens the file at
 * FilePath and closes it before returning, and most methods share the Counter1 and Counter2 fields
 * as loop variables.
 */
using System;
using System.IO;
using System.Collections;

namespace Halos_Bane
{
    /// <summary>
    /// Holds the parsed state of one map file; the arrays LoadHeader fills are indexed by tag
    /// number, and the code reads tagFilePaths with that same index when it needs a tag's path.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// This first one is to set the path, much swagger
        /// </summary>
        public string FilePath = null;
        /// <summary>
        /// some static header declared variables
        /// </summary>
        public int version;
        /// <summary>
        /// The fields from fileSize to signature are filled by LoadHeader from fixed header
        /// positions and hold the raw values read, with no range check.
        /// </summary>
        public int fileSize;
        public int indexOffset;
        /// <summary>
        /// Added to indexOffset, this gives the bound a translated pointer must exceed to be kept,
        /// and the position the first tag's address is made to translate to.
        /// </summary>
        public int metaStart;
        public int metaSize;
        public int combinedSize;
        public int offsetToStrangeFileStrings;
        public int stringIndicesNames;
        public int stringIndicesCount;
        public int sizeOfStringIndices;
        public int offsetToStringIndicesIndex;
        public int offsetToStringIndicesStrings;
        public string mapName;
        public string scenarioPath;
        public int fileCount;
        public int fileTableOffset;
        public int fileTableSize;
        public int filesIndex;
        public int signature;
        /// <summary>
        /// dynamic string indices array
        /// </summary>
        public string[] stringIndices = null;
        /// <summary>
        /// dynamic file paths array
        /// </summary>
        public string[] tagFilePaths = null;
        /// <summary>
        /// docs say this sets up the primary magic adresses subtract it from the addheader address values
        /// </summary>
        public int primaryMagic;
        /// <summary>
        /// This is the amount of possible tag group classes, it can be more than the total number of canidate tags
        /// </summary>
        public int tagTypeCount;
        /// <summary>
        /// This offset leads to the beginning of the data info table for the tags
        /// </summary>
        public int tagsOffset;
        /// <summary>
        /// This variable holds the total number of canidate tags
        /// </summary>
        public int metaCount;
        /// <summary>
        /// this variable holds the second magic
        /// </summary>
        public int secondaryMagic;
        /// <summary>
        /// dynamic tag group class array for the treeview
        /// </summary>
        public string[] tagClass = null;
        /// <summary>
        /// dynamic tag class handler
        /// </summary>
        public string[] tagParentClass = null;
        public string[] tagGrandParentClass = null;
        /// <summary>
        /// dynamic tag group class array for the tag index
        /// </summary>
        public string[] tagIndextagclass = null;
        /// <summary>
        /// dynamic tag ID array for the tag index
        /// </summary>
        public int[] tagIndexTagID = null;
        /// <summary>
        /// dynamic tag offset array for the tag index
        /// </summary>
        public int[] tagIndexTagOffset = null;
        /// <summary>
        /// dynamic total tag size array for the tag index
        /// </summary>
        public int[] tagIndexTagSize = null;
        /// <summary>
        /// dynamic reflexive offset array for the meta scanner
        /// </summary>
        public ArrayList tagMetaReflexiveOffset = new ArrayList();
        /// <summary>
        /// dynamic chunk count array for the meta scanner
        /// </summary>
        public ArrayList tagMetaReflexiveChunkCount = new ArrayList();
        /// <summary>
        /// dynamic translated reflexive offset array for the meta scanner
        /// </summary>
        public ArrayList tagMetaReflexiveTranslatedOffset = new ArrayList();
        /// <summary>
        /// index of the tag selected in the meta tree
        /// </summary>
        public int metaTreeSelectedNodeIndex = -1;
        /// <summary>
        /// tag type index of the node selected in the meta tree
        /// </summary>
        public int metaTreeSelectedNodeTagTypeIndex = -1;

        /// <summary>
        /// Filled by calculateReflexiveInfo; apart from tagMetaReflexiveChunkOffsets, which holds
        /// one sorted entry per chunk, element i of each list describes the pointer MetaScanner
        /// stored at index i.
        /// </summary>
        public ArrayList tagMetaReflexiveChunkSize = new ArrayList();
        public ArrayList tagMetaReflexiveNestedOffset = new ArrayList();
        public ArrayList tagMetaReflexiveNestedBool = new ArrayList();
        public ArrayList tagMetaReflexiveNestedParentOffset = new ArrayList();
        public ArrayList tagMetaReflexiveChunkOffsets = new ArrayList();
        public ArrayList tagMetaReflexiveNextTranslatedOffset = new ArrayList();
        public ArrayList tagMetaReflexiveTag = new ArrayList();
        /// <summary>
        /// Start positions, relative to fileTableOffset, of one name and the next; after the loop
        /// the ending value holds the start of the last name, which is read from there.
        /// </summary>
        private int TableStartingOffset;
        private int TableEndingOffset;
        /// <summary>
        /// Buffer for four-character class codes, which are stored in reverse character order and
        /// flipped with Array.Reverse before becoming strings.
        /// </summary>
        private char[] TagReverser;
        /// <summary>
        /// Shared loop counters; a method that calls another one while looping keeps its own loop
        /// variable, since TagScanner and scanInterflexives reset Counter1.
        /// </summary>
        private int Counter1;
        private int Counter2;
        /// <summary>
        /// Scratch lists refilled by each scanInterflexives call with the pointers found in the tag
        /// holding an out-of-tag target, all relative to that tag.
        /// </summary>
        private ArrayList interflexivesTranslatedOffset = new ArrayList();
        private ArrayList interflexivesOffset = new ArrayList();
        private ArrayList interflexivesChunkCount = new ArrayList();
        /// <summary>
        /// Path of the text file SaveMeta creates or overwrites.
        /// </summary>
        public string saveMetaFilePath;

        /// <summary>
        /// Reads header values, then the name table, then the class list and tag index; the name
        /// table needs fileTableOffset and filesIndex, and the tag index needs both magic values,
        /// so the order is fixed. Every array is reallocated, so a second call replaces the earlier
        /// results.
        /// </summary>
        public void LoadHeader()
        {

            //start reading map data
            FileStream readMapData = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite);

            BinaryReader mapDataReader = new BinaryReader(readMapData);

            //go to file in map that is declared as the map size in decimal
            mapDataReader.BaseStream.Seek(0x8, SeekOrigin.Begin);
            // BinaryReader reads Int32 values little-endian; fileSize later bounds every
            // translated pointer in the scans.
            fileSize = mapDataReader.ReadInt32();

            //add header offset
            mapDataReader.BaseStream.Seek(0x10, SeekOrigin.Begin);
            // These four Int32 values are consecutive, so no seek is needed between them.
            indexOffset = mapDataReader.ReadInt32();
            metaStart = mapDataReader.ReadInt32();
            metaSize = mapDataReader.ReadInt32();
            combinedSize = mapDataReader.ReadInt32();


            //this one has a name
            mapDataReader.BaseStream.Seek(0x158, SeekOrigin.Begin);
            offsetToStrangeFileStrings = mapDataReader.ReadInt32();



            // ReadChars returns the full requested count when enough data remains, so mapName and
            // scenarioPath keep any padding characters after the text; scenarioPath is read
            // straight after mapName with no seek.
            mapDataReader.BaseStream.Seek(0x198, SeekOrigin.Begin);
            mapName = new string(mapDataReader.ReadChars(36));

            //this was the scenario path
            scenarioPath = new string(mapDataReader.ReadChars(64));


            //here be the file path things
            mapDataReader.BaseStream.Seek(0x2C0, SeekOrigin.Begin);
            // fileCount, fileTableOffset, fileTableSize, filesIndex and signature are five
            // consecutive Int32 values.
            fileCount = mapDataReader.ReadInt32();
            fileTableOffset = mapDataReader.ReadInt32();
            fileTableSize = mapDataReader.ReadInt32();
            filesIndex = mapDataReader.ReadInt32();

            signature = mapDataReader.ReadInt32();

            tagFilePaths = new string[fileCount];

            // Stops at fileCount - 2 because each pass also reads the following start; the last
            // name has no following start and is read after the loop.
            for (Counter1 = 0; Counter1 < fileCount - 1; Counter1++)
            {
                // filesIndex holds one Int32 start per name, so this name's start and the next
                // name's start come from consecutive slots.
                mapDataReader.BaseStream.Seek(filesIndex + Counter1 * 4, SeekOrigin.Begin);
                TableStartingOffset = mapDataReader.ReadInt32();
                TableEndingOffset = mapDataReader.ReadInt32();
                mapDataReader.BaseStream.Seek(fileTableOffset + TableStartingOffset, SeekOrigin.Begin);
                // The length is the gap between the two starts less one character; starts 0 and 12
                // give an 11-character name.
                tagFilePaths[Counter1] = new string(mapDataReader.ReadChars(TableEndingOffset - TableStartingOffset - 1));
            }

            // The last name runs from its start to fileTableSize, again less one character; a last
            // start of 300 with fileTableSize 320 gives 19 characters.
            mapDataReader.BaseStream.Seek(fileTableOffset + TableEndingOffset, SeekOrigin.Begin);
            tagFilePaths[fileCount - 1] = new string(mapDataReader.ReadChars(fileTableSize - TableEndingOffset - 1));

            mapDataReader.BaseStream.Seek(indexOffset, SeekOrigin.Begin);
            // The first Int32 at indexOffset is treated as an address of indexOffset + 32, where
            // the class list begins, so primaryMagic is the gap between stored addresses and file
            // positions here; indexOffset 0x2000 with a stored 0x5020 gives 0x3000.
            primaryMagic = mapDataReader.ReadInt32() - (indexOffset + 32);
            tagTypeCount = mapDataReader.ReadInt32();
            // Translated with primaryMagic: with the value above, a stored 0x5100 gives tagsOffset
            // 0x2100.
            tagsOffset = mapDataReader.ReadInt32() - primaryMagic;


            // Skips the 12 bytes after the three values just read to reach metaCount.
            mapDataReader.BaseStream.Seek(indexOffset + 24, SeekOrigin.Begin);
            metaCount = mapDataReader.ReadInt32();

            mapDataReader.BaseStream.Seek(tagsOffset + 8, SeekOrigin.Begin);
            // Tag index entries are 16 bytes (class, ID, address, size), so tagsOffset + 8 is the
            // first tag's address; secondaryMagic makes that address translate to indexOffset +
            // metaStart, and the same subtraction then translates every tag address and scanned
            // pointer.
            secondaryMagic = mapDataReader.ReadInt32() - (indexOffset + metaStart);

            //tag class array
            tagClass = new string[tagTypeCount];
            for (Counter1 = 0; Counter1 < tagTypeCount; Counter1++)
            {
                // Class entries are 12 bytes apart from indexOffset + 32, and only the first four
                // characters of each are read.
                mapDataReader.BaseStream.Seek(indexOffset + 32 + Counter1 * 12, SeekOrigin.Begin);
                TagReverser = mapDataReader.ReadChars(4);
                Array.Reverse(TagReverser);
                tagClass[Counter1] = new string(TagReverser);
            }
            /****tag index info array****/
            tagIndextagclass = new string[metaCount];
            tagIndexTagID = new int[metaCount];
            tagIndexTagOffset = new int[metaCount];
            tagIndexTagSize = new int[metaCount];
            // Fills the four parallel arrays from 16-byte entries; the address is translated with
            // secondaryMagic into a file position, while the size is kept as read.
            for (Counter1 = 0; Counter1 < metaCount; Counter1++)
            {
                mapDataReader.BaseStream.Seek(tagsOffset + (Counter1 * 16), SeekOrigin.Begin);
                TagReverser = mapDataReader.ReadChars(4);
                Array.Reverse(TagReverser);
                tagIndextagclass[Counter1] = new string(TagReverser);
                tagIndexTagID[Counter1] = mapDataReader.ReadInt32();
                tagIndexTagOffset[Counter1] = (mapDataReader.ReadInt32() - secondaryMagic);
                tagIndexTagSize[Counter1] = mapDataReader.ReadInt32();
            }

            // Closing the reader also closes readMapData, so the second Close has no further
            // effect.
            mapDataReader.Close();
            readMapData.Close();


        }

        /// <summary>
        /// Builds the reflexive list for the tag at metaTreeSelectedNodeIndex. Each step reads
        /// fields earlier ones set: ending offsets need the ending tag chosen by
        /// interflexiveChecker, chunk sizes need ending offsets, nested offsets need chunk sizes,
        /// and duplicates are found through parent and nested offsets, so the order cannot change
        /// freely.
        /// </summary>
        public ArrayList TagLoader()
        {
            ArrayList Reflexives = new ArrayList();
            Reflexives.AddRange(TagScanner(metaTreeSelectedNodeIndex));
            Reflexives = interflexiveChecker(Reflexives);
            Reflexives = reflexiveEndingOffsetCalculator(Reflexives);
            Reflexives = reflexiveChunkSizeCalculator(Reflexives);
            Reflexives = reflexiveParentReflexiveCalculator(Reflexives);
            Reflexives = ReflexiveNestedOffsetCalculator(Reflexives);
            Reflexives = URRemover(Reflexives);
            Reflexives = ReflexivesDuplicateRemover(Reflexives);
            return Reflexives;
        }
        /// <summary>
        /// Scans the meta of a tag for reflexives
        /// </summary>
        private ArrayList TagScanner(int tagToScan)
        {
            // Returns one new entry per position in the tag that passes the pointer test, without
            // resolving targets in other tags; positions are stored both absolute and relative to
            // this tag.
            ArrayList Reflexives = new ArrayList();

            FileStream readTagData = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite);
            BinaryReader tagDataReader = new BinaryReader(readTagData);

            // Index of the next entry, so each new entry can be read back and filled in place.
            int ReflexivesCounter = 0;
            // Together with fileSize this keeps only targets strictly between indexOffset +
            // metaStart and the file size.
            int metaStartPlusIndexOffset = indexOffset + metaStart;
            int chunkCount;
            int testDWORD;
            int translatedOffset;
            // The scan steps 4 bytes at a time but reads 8 bytes each time, so its last position
            // is two dwords short of the tag end. For example, a 100-byte tag gives 24 positions,
            // and the last one, at 92, reads through byte 100 and no further.
            for (Counter1 = 0; Counter1 < tagIndexTagSize[tagToScan] / 4 - 1; Counter1++)
            {
                tagDataReader.BaseStream.Seek(tagIndexTagOffset[tagToScan] + Counter1 * 4, SeekOrigin.Begin);
                // The count is read unsigned, so any nonzero value passes chunkCount > 0, while
                // the following 16-bit word must be zero.
                chunkCount = tagDataReader.ReadUInt16();
                testDWORD = tagDataReader.ReadInt16();
                translatedOffset = (tagDataReader.ReadInt32() - secondaryMagic);
                ScannedReflexives Reflexive;
                if (translatedOffset > metaStartPlusIndexOffset && translatedOffset < fileSize && testDWORD == 0 && chunkCount > 0)
                {
                    Reflexives.Add(new ScannedReflexives());
                    Reflexive = (ScannedReflexives)Reflexives[ReflexivesCounter];
                    // Both tags start as the scanned tag; interflexiveChecker replaces the ending
                    // tag when the target lies elsewhere.
                    Reflexive.startingTag = tagFilePaths[tagToScan];
                    Reflexive.endingTag = tagFilePaths[tagToScan];
                    Reflexive.reflexivesChunkCount = chunkCount;
                    // With Counter1 at 10 in a tag at 5000, the pointer field is stored as 5040
                    // and as 40 in the tag.
                    Reflexive.reflexivesOffset = Counter1 * 4 + tagIndexTagOffset[tagToScan];
                    Reflexive.reflexivesOffsetInTag = Counter1 * 4;
                    Reflexive.reflexivesTranslatedOffset = translatedOffset;
                    Reflexive.reflexivesTranslatedOffsetInTag = translatedOffset - tagIndexTagOffset[tagToScan];
                    Reflexive.reflexivesStartingTagIndexIndexer = tagToScan;
                    // A value below 0 or at or above the tag size means the pointer leaves its own tag.
                    // interflexiveChecker looks for exactly that condition.
                    Reflexive.reflexivesInterflexiveTester = translatedOffset - tagIndexTagOffset[tagToScan];
                    Reflexive.reflexivesEndingTagIndexIndexer = tagToScan;
                    Reflexives[ReflexivesCounter] = Reflexive;
                    ReflexivesCounter++;
                }
            }
            Reflexives.TrimToSize();
            tagDataReader.Close();
            readTagData.Close();
            return Reflexives;
        }
        private ArrayList interflexiveChecker(ArrayList reflexives)
        {
            //This is where all the Interflexives are added
            int reflexiveIndex;
            int tagIndex;
            int reflexivesCounter;
            // Holds the tags already scanned, starting with the selected one, which TagLoader
            // scanned before this call.
            ArrayList scannedTags = new ArrayList();
            scannedTags.Add(metaTreeSelectedNodeIndex);
            // Starts at 1 so that the first pass runs.
            int resolvedInPass = 1;
            // Scanning a newly reached tag can add pointers that lead into further tags, so passes
            // repeat until one resolves nothing. Setting the tester to 0 marks an entry as
            // resolved; an entry whose target lies in no tag stays unresolved. The count is taken
            // at the start of each pass, so entries added during a pass are checked in the next one.
            while (resolvedInPass != 0)
            {
                resolvedInPass = 0;
                ScannedReflexives TempReflexives = new ScannedReflexives();
                reflexivesCounter = reflexives.Count;
                // Resolved entries have tester 0 and are skipped; local counters are used here
                // because TagScanner, called inside, resets Counter1.
                for (reflexiveIndex = 0; reflexiveIndex < reflexivesCounter; reflexiveIndex++)
                    if (((ScannedReflexives)reflexives[reflexiveIndex]).reflexivesInterflexiveTester < 0 | ((ScannedReflexives)reflexives[reflexiveIndex]).reflexivesInterflexiveTester >= tagIndexTagSize[((ScannedReflexives)reflexives[reflexiveIndex]).reflexivesStartingTagIndexIndexer])
                    {
                        // Searches every tag for the range holding the absolute target; with a tag
                        // at 8000 of size 300, a target of 8120 matches and gets 120 as its offset
                        // in that tag. If ranges overlap, each later match overwrites the earlier
                        // one.
                        for (tagIndex = 0; tagIndex < metaCount; tagIndex++)
                        {
                            if (((ScannedReflexives)reflexives[reflexiveIndex]).reflexivesTranslatedOffset >= tagIndexTagOffset[tagIndex] && ((ScannedReflexives)reflexives[reflexiveIndex]).reflexivesTranslatedOffset < tagIndexTagOffset[tagIndex] + tagIndexTagSize[tagIndex])
                            {
                                // The entry is read, changed and stored back at its index;
                                // AddRange only appends, so reflexiveIndex still names the same
                                // entry when it is written back.
                                TempReflexives = (ScannedReflexives)reflexives[reflexiveIndex];
                                TempReflexives.endingTag = tagFilePaths[tagIndex];
                                TempReflexives.reflexivesEndingTagIndexIndexer = tagIndex;
                                TempReflexives.reflexivesInterflexiveTester = 0;
                                resolvedInPass = 1;
                                TempReflexives.reflexivesTranslatedOffsetInTag = TempReflexives.reflexivesTranslatedOffset - tagIndexTagOffset[tagIndex];
                                // scannedTags keeps each tag, the selected one included, from being scanned and appended more than once.
                                if (scannedTags.IndexOf(tagIndex) == -1)
                                    reflexives.AddRange(TagScanner(tagIndex));
                                // Adding a tag already present only repeats it in scannedTags, and
                                // IndexOf still finds it, so no second scan happens.
                                scannedTags.Add(tagIndex);
                                reflexives[reflexiveIndex] = TempReflexives;
                            }
                        }
                    }
            }
            reflexives.TrimToSize();
            return reflexives;
        }
        /// <summary>
        /// Calculates the ending offset for every reflexive, see landing site comments for more details on how it works
        /// </summary>
        private ArrayList reflexiveEndingOffsetCalculator(ArrayList reflexives)
        {
            ScannedReflexives TempReflexives = new ScannedReflexives();
            int currentPossibleLandingSite;
            // Equal targets are ignored by the strict comparison below, so several pointers to one
            // block share the same end.
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
            {
                /*first it sets the landingsite to the size of the tag, its simple to end the reflexive there. And basicall 
                 *a reflexive always ends at the end of the containing tag, so this is just for cleaning up anything not 
                 *ending at the end of the tag(it never happens), it would mean there are reflexives not covering a whole 
                 *tags space, leaving some reflexives out of scanning process. 
                 *We use a sort of point and click for all possible interior pointers*/
                currentPossibleLandingSite = tagIndexTagOffset[((ScannedReflexives)reflexives[Counter1]).reflexivesEndingTagIndexIndexer] + tagIndexTagSize[((ScannedReflexives)reflexives[Counter1]).reflexivesEndingTagIndexIndexer];
                //this one checks to see if there is a reflexive that its translated offset that is 
                //in between the it's own and the possible landing site, if there is, it becomes the possible landing site
                for (Counter2 = 0; Counter2 < reflexives.Count; Counter2++)
                    if (((ScannedReflexives)reflexives[Counter1]).reflexivesTranslatedOffset < ((ScannedReflexives)reflexives[Counter2]).reflexivesTranslatedOffset & ((ScannedReflexives)reflexives[Counter2]).reflexivesTranslatedOffset < currentPossibleLandingSite)
                        currentPossibleLandingSite = ((ScannedReflexives)reflexives[Counter2]).reflexivesTranslatedOffset;
                //processed reflexive in the final landing site

                TempReflexives = (ScannedReflexives)reflexives[Counter1];
                // With the ending tag at 1000 of size 200, a target of 1040 and other targets at
                // 1100 and 1160, the end is 1100, stored as 1100 and as 100 in the tag.
                TempReflexives.reflexivesEndingOffsetInTag = currentPossibleLandingSite - tagIndexTagOffset[((ScannedReflexives)reflexives[Counter1]).reflexivesEndingTagIndexIndexer];
                TempReflexives.reflexivesEndingOffset = currentPossibleLandingSite;
                reflexives[Counter1] = TempReflexives;
            }
            return reflexives;
        }
        private ArrayList reflexiveParentReflexiveCalculator(ArrayList reflexives)
        {
            ScannedReflexives Reflexive;
            int hypothesisParentPointer;
            int landingsite;

            // The parent is the largest target above the start of the entry's starting tag and at
            // or below the entry's own field position; the parent offset is the field that points
            // at it. A tag at 1000, an entry at 1120 and targets 1040 (from 1008) and 1100 (from
            // 1012) give parent 1100 and parent offset 1012, or 100 and 12 in the tag.
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
            {
                hypothesisParentPointer = tagIndexTagOffset[((ScannedReflexives)reflexives[Counter1]).reflexivesStartingTagIndexIndexer];
                landingsite = hypothesisParentPointer;
                // With no qualifying target both values stay at the tag start, giving 0 in the
                // tag; when several entries share the largest target, the first in the list
                // supplies the parent offset.
                for (Counter2 = 0; Counter2 < reflexives.Count; Counter2++)
                    if (((ScannedReflexives)reflexives[Counter1]).reflexivesOffset >= ((ScannedReflexives)reflexives[Counter2]).reflexivesTranslatedOffset &
                        ((ScannedReflexives)reflexives[Counter2]).reflexivesTranslatedOffset > hypothesisParentPointer)
                    {
                        hypothesisParentPointer = ((ScannedReflexives)reflexives[Counter2]).reflexivesTranslatedOffset;
                        landingsite = ((ScannedReflexives)reflexives[Counter2]).reflexivesOffset;
                    }

                Reflexive = (ScannedReflexives)reflexives[Counter1];
                Reflexive.reflexivesParentTranslatedOffset = hypothesisParentPointer;
                Reflexive.reflexivesParentTranslatedOffsetInTag = hypothesisParentPointer - tagIndexTagOffset[Reflexive.reflexivesStartingTagIndexIndexer];
                Reflexive.reflexivesParentOffset = landingsite;
                Reflexive.reflexivesParentOffsetInTag = landingsite - tagIndexTagOffset[Reflexive.reflexivesStartingTagIndexIndexer];

                reflexives[Counter1] = Reflexive;
            }
            return reflexives;
        }
        private ArrayList reflexiveChunkSizeCalculator(ArrayList reflexives)
        {
            ScannedReflexives Reflexive;
            // The block length is divided by the chunk count in float, so a remainder is kept: 100
            // bytes over 3 chunks gives about 33.33. Both in-tag offsets are relative to the
            // ending tag, and the count is at least 1 because the scan keeps only positive counts.
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
            {
                Reflexive = (ScannedReflexives)reflexives[Counter1];
                Reflexive.reflexivesChunkSize = (Convert.ToSingle(Reflexive.reflexivesEndingOffsetInTag) - Convert.ToSingle(Reflexive.reflexivesTranslatedOffsetInTag)) / Convert.ToSingle(Reflexive.reflexivesChunkCount);
                reflexives[Counter1] = Reflexive;
            }
            return reflexives;
        }
        private ArrayList ReflexiveNestedOffsetCalculator(ArrayList reflexives)
        {
            ScannedReflexives Reflexive;
            ArrayList nestedChunkOffsets = new ArrayList();
            // Collects every chunk start of every entry as an absolute float, target + k * chunk
            // size for k from 0 to count - 1; a target at 1100 with chunk size 25 and 3 chunks
            // adds 1100, 1125 and 1150.
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
                for (Counter2 = 0; Counter2 < ((ScannedReflexives)reflexives[Counter1]).reflexivesChunkCount; Counter2++)
                {
                    nestedChunkOffsets.Add(((ScannedReflexives)reflexives[Counter1]).reflexivesChunkSize * Convert.ToSingle(Counter2) + Convert.ToSingle(((ScannedReflexives)reflexives[Counter1]).reflexivesTranslatedOffset));
                }
            // fileSize closes the last interval so the final chunk start can match; it is
            // converted to float because ArrayList.Sort compares through Single.CompareTo, which
            // throws on a value of another type.
            nestedChunkOffsets.Add(Convert.ToSingle(fileSize));
            nestedChunkOffsets.Sort();
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
            {
                Reflexive = (ScannedReflexives)reflexives[Counter1];
                Reflexive.reflexivesNestedOffset = 0.0F;
                // Finds the interval between consecutive sorted starts that strictly contains the
                // entry's field position and keeps its distance from the lower start; starts 1100,
                // 1125 and 1150 with a field at 1132 give 7, while a field exactly on a start
                // keeps 0.
                for (Counter2 = 0; Counter2 < nestedChunkOffsets.Count - 1; Counter2++)
                {
                    if (Convert.ToSingle(Reflexive.reflexivesOffset) > Convert.ToSingle(nestedChunkOffsets[Counter2]) &&
                        Convert.ToSingle(Reflexive.reflexivesOffset) < Convert.ToSingle(nestedChunkOffsets[Counter2 + 1]))
                        Reflexive.reflexivesNestedOffset = Convert.ToSingle(Reflexive.reflexivesOffset) -
                            Convert.ToSingle(nestedChunkOffsets[Counter2]);
                }
                reflexives[Counter1] = Reflexive;
            }
            return reflexives;
        }
        private ArrayList URRemover(ArrayList reflexives)
        {

            ArrayList reachedReflexives = new ArrayList(0);
            // Moves every entry found in the selected tag into the result; Counter1 steps back
            // after each RemoveAt so the entry sliding into the freed slot is still checked.
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
                if (((ScannedReflexives)reflexives[Counter1]).reflexivesStartingTagIndexIndexer == metaTreeSelectedNodeIndex)
                {
                    reachedReflexives.Add(reflexives[Counter1]);
                    reflexives.RemoveAt(Counter1);
                    reflexives.TrimToSize();
                    Counter1--;
                }
            reachedReflexives.TrimToSize();
            bool reflexiveReached = true;
            // Moves in any remaining entry whose field lies inside a reached block, from its
            // target up to but not including its ending offset, until a pass moves nothing.
            // Entries appended during a pass are walked in that pass too, since Counter2's bound
            // is rechecked, and entries never reached are dropped.
            while (reflexiveReached)
            {
                reflexiveReached = false;
                for (Counter2 = 0; Counter2 < reachedReflexives.Count; Counter2++)
                {

                    for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
                        if (((ScannedReflexives)reflexives[Counter1]).reflexivesOffset >= ((ScannedReflexives)reachedReflexives[Counter2]).reflexivesTranslatedOffset &
                            ((ScannedReflexives)reflexives[Counter1]).reflexivesOffset < ((ScannedReflexives)reachedReflexives[Counter2]).reflexivesEndingOffset)
                        {
                            reachedReflexives.Add(reflexives[Counter1]);
                            reflexives.RemoveAt(Counter1);
                            Counter1--;
                            reflexiveReached = true;
                        }
                }
            }
            // Entries come back in the order they were reached, those of the selected tag first.
            return reachedReflexives;
        }
        private ArrayList ReflexivesDuplicateRemover(ArrayList reflexives)
        {
            /*Now we remove reflexives that are exactly the same*/
            int ReflexivesCounter = reflexives.Count;
            float nestedOffset;
            int parentOffset;
            bool duplicateRemoved = true;
            // Entries with equal parent offsets and equal nested offsets, such as one field found
            // in several chunks under one parent pointer, count as duplicates; the one at Counter2
            // is removed and one of each group remains. Entries whose parent offset in tag is 0
            // are never removed.
            while (duplicateRemoved)
            {
                // RemoveAt shifts later entries down without the counters stepping back, so passes
                // repeat until one removes nothing.
                duplicateRemoved = false;
                for (Counter1 = 0; Counter1 < ReflexivesCounter; Counter1++)
                {
                    nestedOffset = ((ScannedReflexives)reflexives[Counter1]).reflexivesNestedOffset;
                    parentOffset = ((ScannedReflexives)reflexives[Counter1]).reflexivesParentOffset;
                    for (Counter2 = 0; Counter2 < ReflexivesCounter; Counter2++)
                        if (((ScannedReflexives)reflexives[Counter2]).reflexivesNestedOffset == nestedOffset &&
                            ((ScannedReflexives)reflexives[Counter2]).reflexivesParentOffset == parentOffset &&
                             Counter2 != Counter1 && ((ScannedReflexives)reflexives[Counter2]).reflexivesParentOffsetInTag != 0)
                        {
                            duplicateRemoved = true;
                            reflexives.RemoveAt(Counter2);
                            ReflexivesCounter--;
                        }
                }
            }
            return reflexives;
        }
        public void MetaScanner()
        {
            // Scans only the selected tag, storing each pointer's count, its field position and
            // its target, both relative to the tag; a target in another tag comes out negative or
            // at least the tag size. The lists are cleared so a new selection does not append to
            // the last one.
            tagMetaReflexiveTranslatedOffset.Clear();
            tagMetaReflexiveOffset.Clear();
            tagMetaReflexiveChunkCount.Clear();

            FileStream readTagData = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite);
            BinaryReader tagDataReader = new BinaryReader(readTagData);

            int metaStartPlusIndexOffset = indexOffset + metaStart;
            int chunkCount;
            int testDWORD;
            int translatedOffset;
            for (Counter1 = 0; Counter1 < tagIndexTagSize[metaTreeSelectedNodeIndex] / 4 - 1; Counter1++)
            {
                tagDataReader.BaseStream.Seek(tagIndexTagOffset[metaTreeSelectedNodeIndex] + Counter1 * 4, SeekOrigin.Begin);
                // ReadInt16 is signed here, so a stored count of 0x8000 or more reads as negative
                // and fails chunkCount > 0.
                chunkCount = tagDataReader.ReadInt16();
                testDWORD = tagDataReader.ReadInt16();
                translatedOffset = (tagDataReader.ReadInt32() - secondaryMagic);
                if (translatedOffset > metaStartPlusIndexOffset && translatedOffset < fileSize && testDWORD == 0 && chunkCount > 0)
                {
                    tagMetaReflexiveChunkCount.Add(chunkCount);
                    tagMetaReflexiveOffset.Add(Counter1 * 4);
                    tagMetaReflexiveTranslatedOffset.Add(translatedOffset - tagIndexTagOffset[metaTreeSelectedNodeIndex]);
                }
            }
            tagMetaReflexiveChunkCount.TrimToSize();
            tagMetaReflexiveOffset.TrimToSize();
            tagMetaReflexiveTranslatedOffset.TrimToSize();
            tagDataReader.Close();
            readTagData.Close();
        }
        public void calculateReflexiveInfo()
        {
            // Needs the three lists MetaScanner filled and rebuilds every derived list from
            // scratch, relative to the selected tag.
            tagMetaReflexiveChunkSize.Clear();
            tagMetaReflexiveNestedOffset.Clear();
            tagMetaReflexiveNestedBool.Clear();
            tagMetaReflexiveChunkOffsets.Clear();
            tagMetaReflexiveNestedParentOffset.Clear();
            tagMetaReflexiveNextTranslatedOffset.Clear();
            tagMetaReflexiveTag.Clear();
            // This local hides the shared Counter2 field for the rest of the method, so these
            // loops leave the field unchanged.
            int Counter2;

            // The next offset is the smallest target that is not negative, lies above this entry's
            // target and is below the tag size, else the tag size: targets 40, 90 and 150 in a
            // 200-byte tag give 90, 150 and 200. Every entry is labelled Reflexive here and
            // interflexives are relabelled later.
            for (Counter1 = 0; Counter1 < tagMetaReflexiveOffset.Count; Counter1++)
            {
                tagMetaReflexiveTag.Add("Reflexive");
                int nextTranslatedOffset = tagIndexTagSize[metaTreeSelectedNodeIndex];
                for (Counter2 = 0; Counter2 < tagMetaReflexiveOffset.Count; Counter2++)
                    if (0 <= Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]) &
                        Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter1]) < Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]) &
                        Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]) < nextTranslatedOffset)
                        nextTranslatedOffset = Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]);
                tagMetaReflexiveNextTranslatedOffset.Add(nextTranslatedOffset);
            }
            tagMetaReflexiveNextTranslatedOffset.TrimToSize();
            tagMetaReflexiveTag.TrimToSize();


            for (Counter1 = 0; Counter1 < tagMetaReflexiveOffset.Count; Counter1++)
            {
                // The parent is the largest target at or below this pointer's position, or 0
                // when there is none.
                int parentOffset = 0;
                // A target of 0 or below is never chosen, since it must exceed the starting 0;
                // with targets 40 and 90, a field at 120 gets 90 and a field at 20 gets 0.
                for (Counter2 = 0; Counter2 < tagMetaReflexiveOffset.Count; Counter2++)
                    if (Convert.ToInt32(tagMetaReflexiveOffset[Counter1]) >= Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]) &
                        Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]) > parentOffset)
                        parentOffset = Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter2]);
                tagMetaReflexiveNestedParentOffset.Add(parentOffset);
            }
            tagMetaReflexiveNestedParentOffset.TrimToSize();

            // Integer division drops the remainder: a block from 40 to 90 with 7 chunks gives 50 /
            // 7 = 7; the count is never 0 because MetaScanner keeps only positive counts.
            for (Counter1 = 0; Counter1 < tagMetaReflexiveOffset.Count; Counter1++)
                tagMetaReflexiveChunkSize.Add((Convert.ToInt32(tagMetaReflexiveNextTranslatedOffset[Counter1]) - Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter1])) / Convert.ToInt32(tagMetaReflexiveChunkCount[Counter1]));
            tagMetaReflexiveChunkSize.TrimToSize();
            // Chunk starts are built from the values before scanInterflexives changes any entry,
            // and sorted ascending for the search below.
            for (Counter1 = 0; Counter1 < tagMetaReflexiveOffset.Count; Counter1++)
                for (Counter2 = 0; Counter2 < Convert.ToInt32(tagMetaReflexiveChunkCount[Counter1]); Counter2++)
                {
                    tagMetaReflexiveChunkOffsets.Add(Convert.ToInt32(tagMetaReflexiveTranslatedOffset[Counter1]) + Convert.ToInt32(tagMetaReflexiveChunkSize[Counter1]) * Counter2);
                }
            tagMetaReflexiveChunkOffsets.TrimToSize();
            tagMetaReflexiveChunkOffsets.Sort();
            for (Counter1 = 0; Counter1 < tagMetaReflexiveOffset.Count; Counter1++)
            {
                // Stays 0 when no chunk start is at or below the field; starts 40, 47 and 54 with
                // a field at 50 give 3.
                int nestedOffset = 0;
                // The chunk starts are sorted ascending, so the last match is the closest start
                // at or below the pointer, and the result is the distance from that start.
                for (Counter2 = 0; Counter2 < tagMetaReflexiveChunkOffsets.Count; Counter2++)
                    if (Convert.ToInt32(tagMetaReflexiveOffset[Counter1]) >= Convert.ToInt32(tagMetaReflexiveChunkOffsets[Counter2]))
                        nestedOffset = Convert.ToInt32(tagMetaReflexiveOffset[Counter1]) - Convert.ToInt32(tagMetaReflexiveChunkOffsets[Counter2]);
                tagMetaReflexiveNestedOffset.Add(nestedOffset);
            }
            tagMetaReflexiveNestedOffset.TrimToSize();


            // Runs last because scanInterflexives overwrites elements at the same index in lists
            // filled above, which must already exist; it keeps its own loop variable since the
            // callee resets Counter1.
            for (int reflexiveIndex = 0; reflexiveIndex < tagMetaReflexiveOffset.Count; reflexiveIndex++)
                if ((Convert.ToInt32(tagMetaReflexiveTranslatedOffset[reflexiveIndex]) >= tagIndexTagSize[metaTreeSelectedNodeIndex]) |
                    (Convert.ToInt32(tagMetaReflexiveTranslatedOffset[reflexiveIndex]) < 0))
                    scanInterflexives(Convert.ToInt32(tagMetaReflexiveTranslatedOffset[reflexiveIndex]), reflexiveIndex);
        }
        private void scanInterflexives(int interflexiveOriginalOffset, int arrayListIndex)
        {

            // Recomputes one entry whose target lies outside the selected tag; the target arrives
            // relative to that tag, so the search below adds the selected tag's offset to get the
            // absolute position.
            interflexivesTranslatedOffset.Clear();
            interflexivesOffset.Clear();
            interflexivesChunkCount.Clear();

            int interflexiveOffsetInTag = 0;
            int containingTag = 0;

            // This finds the tag that holds the absolute target and records the target's position
            // inside it. If no tag matches, containingTag stays 0 and tag 0 is scanned.
            for (Counter1 = 0; Counter1 < metaCount; Counter1++)
                if (interflexiveOriginalOffset + tagIndexTagOffset[metaTreeSelectedNodeIndex] >= tagIndexTagOffset[Counter1] &
                    interflexiveOriginalOffset + tagIndexTagOffset[metaTreeSelectedNodeIndex] < tagIndexTagOffset[Counter1] + tagIndexTagSize[Counter1])
                {
                    interflexiveOffsetInTag = interflexiveOriginalOffset + tagIndexTagOffset[metaTreeSelectedNodeIndex] - tagIndexTagOffset[Counter1];
                    containingTag = Counter1;
                }

            FileStream readTagData = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite);
            BinaryReader tagDataReader = new BinaryReader(readTagData);
            int chunkCount;
            int testDWORD;
            int translatedOffset;
            int metaStartPlusIndexOffset = indexOffset + metaStart;
            // Scans the containing tag with the same pointer test MetaScanner uses, storing
            // targets relative to that tag.
            for (Counter1 = 0; Counter1 < tagIndexTagSize[containingTag] / 4 - 1; Counter1++)
            {
                tagDataReader.BaseStream.Seek(tagIndexTagOffset[containingTag] + Counter1 * 4, SeekOrigin.Begin);
                chunkCount = tagDataReader.ReadInt16();
                testDWORD = tagDataReader.ReadInt16();
                translatedOffset = (tagDataReader.ReadInt32() - secondaryMagic);
                if (testDWORD == 0 & chunkCount > 0 & translatedOffset > metaStartPlusIndexOffset & translatedOffset < fileSize)
                {
                    interflexivesTranslatedOffset.Add(translatedOffset - tagIndexTagOffset[containingTag]);
                    interflexivesChunkCount.Add(chunkCount);
                    interflexivesOffset.Add(Counter1 * 4);
                }
            }


            interflexivesTranslatedOffset.TrimToSize();
            interflexivesOffset.TrimToSize();
            interflexivesChunkCount.TrimToSize();

            tagDataReader.Close();
            readTagData.Close();
            // The block ends at the nearest target in the containing tag strictly above the
            // entry's target, or at that tag's size. A target at 40 in a 200-byte tag with other
            // targets at 90 and 150 gives 90, and with 5 chunks the size becomes (90 - 40) / 5 =
            // 10.
            int endingIn = tagIndexTagSize[containingTag];
            if (interflexivesTranslatedOffset.Count != 0)
            {
                for (Counter1 = 0; Counter1 < interflexivesTranslatedOffset.Count; Counter1++)
                    if (interflexiveOffsetInTag < Convert.ToInt32(interflexivesTranslatedOffset[Counter1]) &
                        Convert.ToInt32(interflexivesTranslatedOffset[Counter1]) < endingIn)
                        endingIn = Convert.ToInt32(interflexivesTranslatedOffset[Counter1]);
            }
            // The translated offset, chunk size and next offset become relative to the containing
            // tag and the label names its path, while the parent and nested offset lists keep
            // their earlier values.
            tagMetaReflexiveTranslatedOffset[arrayListIndex] = interflexiveOffsetInTag;
            tagMetaReflexiveChunkSize[arrayListIndex] = (endingIn - interflexiveOffsetInTag) / Convert.ToInt32(tagMetaReflexiveChunkCount[arrayListIndex]);
            tagMetaReflexiveNextTranslatedOffset[arrayListIndex] = endingIn;
            tagMetaReflexiveTag[arrayListIndex] = "Interflexive| " + tagFilePaths[containingTag];
        }
        public void SaveMeta(ArrayList reflexives)
        {
            // Writes the entries to saveMetaFilePath, replacing any file there: one header row,
            // then one row per entry numbered from 0, each value padded to a fixed width, with the
            // two tag paths last.
            StreamWriter saveMetaWriter = File.CreateText(saveMetaFilePath);
            saveMetaWriter.WriteLine("Reflexive#| Offset    | Offset in Tag| ChunkCount| Translated Offset| Translated Offset In Tag| Chunk Size| NestedOffset| Parent Translated offset| Parent Translated Offset In tag| Parent Offset| Parent Offset In tag| Ending Offset|Ending Offset In Tag |   Starting Tag   |   Ending Tag");
            // Each element is cast to ScannedReflexives before its fields are printed, so the list
            // must hold only such entries, as TagLoader returns.
            for (Counter1 = 0; Counter1 < reflexives.Count; Counter1++)
                saveMetaWriter.WriteLine(Counter1.ToString().PadRight(10, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesOffset.ToString().PadRight(10, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesOffsetInTag.ToString().PadRight(13, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesChunkCount.ToString().PadRight(10, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesTranslatedOffset.ToString().PadRight(17, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesTranslatedOffsetInTag.ToString().PadRight(24, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesChunkSize.ToString().PadRight(10, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesNestedOffset.ToString().PadRight(12, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesParentTranslatedOffset.ToString().PadRight(24, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesParentTranslatedOffsetInTag.ToString().PadRight(31, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesParentOffset.ToString().PadRight(13, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesParentOffsetInTag.ToString().PadRight(20, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesEndingOffset.ToString().PadRight(13, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).reflexivesEndingOffsetInTag.ToString().PadRight(20, ' ') + "| " +
                    ((ScannedReflexives)reflexives[Counter1]).startingTag +
                    "    |    " + ((ScannedReflexives)reflexives[Counter1]).endingTag);
            // Closing the writer flushes the buffered rows to the file.
            saveMetaWriter.Close();
        }
    }
}
