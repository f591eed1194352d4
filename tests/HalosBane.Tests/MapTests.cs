using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Halos_Bane.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Writes a map whose tags lie end to end from 0x1100 (index at 0x1000, metaStart 0x100), tag i named
        /// levels\tag{i}, of class bipd for tag 0 and weap for the rest; fields holds a reflexive per triple of
        /// field offset, chunk count and target, all file offsets
        /// </summary>
        static string WriteMap(int[] tagSizes, params int[] fields)
        {
            const int indexOffset = 0x1000, metaStart = 0x100, primaryMagic = 0x10000000, secondaryMagic = 0x20000000;
            int fileSize = indexOffset + metaStart;
            foreach (int size in tagSizes)
                fileSize += size;
            byte[] bytes = new byte[fileSize];
            BinaryWriter w = new BinaryWriter(new MemoryStream(bytes));
            w.Seek(0x8, SeekOrigin.Begin);
            w.Write(fileSize);
            w.Seek(0x10, SeekOrigin.Begin);
            w.Write(indexOffset);
            w.Write(metaStart);
            w.Seek(0x198, SeekOrigin.Begin);
            w.Write("testmap".ToCharArray());

            string paths = "";
            w.Seek(0x600, SeekOrigin.Begin);
            for (int i = 0; i < tagSizes.Length; i++)
            {
                w.Write(paths.Length);
                paths += @"levels\tag" + i + "\0";
            }
            w.Seek(0x400, SeekOrigin.Begin);
            w.Write(paths.ToCharArray());
            w.Seek(0x2C0, SeekOrigin.Begin);
            w.Write(tagSizes.Length);
            w.Write(0x400);
            w.Write(paths.Length);
            w.Write(0x600);

            w.Seek(indexOffset, SeekOrigin.Begin);
            w.Write(indexOffset + 32 + primaryMagic);
            w.Write(2);
            w.Write(0x1040 + primaryMagic);
            w.Seek(indexOffset + 24, SeekOrigin.Begin);
            w.Write(tagSizes.Length);
            w.Seek(indexOffset + 32, SeekOrigin.Begin);
            w.Write("dpib".ToCharArray());
            w.Seek(indexOffset + 44, SeekOrigin.Begin);
            w.Write("paew".ToCharArray());
            w.Seek(0x1040, SeekOrigin.Begin);
            int tagOffset = indexOffset + metaStart;
            for (int i = 0; i < tagSizes.Length; i++)
            {
                w.Write((i == 0 ? "dpib" : "paew").ToCharArray());
                w.Write(i);
                w.Write(tagOffset + secondaryMagic);
                w.Write(tagSizes[i]);
                tagOffset += tagSizes[i];
            }

            for (int i = 0; i < fields.Length; i += 3)
            {
                w.Seek(fields[i], SeekOrigin.Begin);
                w.Write((short)fields[i + 1]);
                w.Write((short)0);
                w.Write(fields[i + 2] + secondaryMagic);
            }
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Tags 0 (0x1100, 0x80), 1 (0x1180, 0x60) and 2 (0x11E0, 0x20). In tag 0: a block of 2 chunks at 0x10,
        /// two pointers to 0x40 at the same place in its two chunks, and a pointer into tag 1 at 0x10. In tag 1:
        /// a pointer at 0x14, inside what tag 0 reaches, and one at 0x04, outside it.
        /// </summary>
        static readonly int[] sampleFields = { 0x1104, 2, 0x1110, 0x1114, 1, 0x1140, 0x112C, 1, 0x1140, 0x1134, 1, 0x1190,
            0x1184, 1, 0x11C0, 0x1194, 1, 0x11B0 };

        /// <summary>
        /// Opens a map of tags 0 (0x80), 1 (0x60) and 2 (0x20) holding the given fields, with tag 0 selected
        /// </summary>
        static Map OpenMap(params int[] fields)
        {
            Map map = new Map();
            map.FilePath = WriteMap(new int[] { 0x80, 0x60, 0x20 }, fields);
            map.LoadHeader();
            map.metaTreeSelectedNodeIndex = 0;
            map.metaTreeSelectedNodeTagTypeIndex = 0;
            return map;
        }

        [Fact]
        public void OpenMapReadsHeaderClassesPathsAndTagIndex()
        {
            Map map = OpenMap(sampleFields);
            Assert.Equal(0x1200, map.fileSize);
            Assert.Equal("testmap", map.mapName.TrimEnd('\0'));
            Assert.Equal(new string[] { "bipd", "weap" }, map.tagClass);
            Assert.Equal(new string[] { @"levels\tag0", @"levels\tag1", @"levels\tag2" }, map.tagFilePaths);
            Assert.Equal(new string[] { "bipd", "weap", "weap" }, map.tagIndextagclass);
            Assert.Equal(new int[] { 0x1100, 0x1180, 0x11E0 }, map.tagIndexTagOffset);
            Assert.Equal(new int[] { 0x80, 0x60, 0x20 }, map.tagIndexTagSize);
        }

        [Fact]
        public void SelectedTagListsItsReflexivesAndFollowsInterflexive()
        {
            Map map = OpenMap(sampleFields);
            map.MetaScanner();
            map.calculateReflexiveInfo();
            Assert.Equal(new object[] { 0x04, 0x14, 0x2C, 0x34 }, map.tagMetaReflexiveOffset.ToArray());
            Assert.Equal(new object[] { 2, 1, 1, 1 }, map.tagMetaReflexiveChunkCount.ToArray());
            Assert.Equal(new object[] { 0x10, 0x40, 0x40, 0x10 }, map.tagMetaReflexiveTranslatedOffset.ToArray());
            Assert.Equal(new object[] { 0x18, 0x40, 0x40, 0x20 }, map.tagMetaReflexiveChunkSize.ToArray());
            Assert.Equal(new object[] { 0, 0x10, 0x10, 0x10 }, map.tagMetaReflexiveNestedParentOffset.ToArray());
            Assert.Equal(new object[] { 0, 4, 4, 0xC }, map.tagMetaReflexiveNestedOffset.ToArray());
            Assert.Equal(new object[] { 0x40, 0x80, 0x80, 0x30 }, map.tagMetaReflexiveNextTranslatedOffset.ToArray());
            Assert.Equal(new object[] { "Reflexive", "Reflexive", "Reflexive", @"Interflexive| levels\tag1" }, map.tagMetaReflexiveTag.ToArray());
        }

        [Fact]
        public void SaveMetaWritesReflexivesReachedFromSelectedTag()
        {
            Map map = OpenMap(sampleFields);
            map.saveMetaFilePath = Path.GetTempFileName();
            map.SaveMeta(map.TagLoader());
            string[] rows = File.ReadAllLines(map.saveMetaFilePath);
            Assert.StartsWith("Reflexive#| Offset    | Offset in Tag|", rows[0]);
            string[] offsets = new string[rows.Length - 1];
            for (int i = 1; i < rows.Length; i++)
                offsets[i - 1] = rows[i].Split('|')[1].Trim();
            // 4396 (0x112C) is a duplicate of 4372 (0x1114); nothing in tag 0 leads to 4484 (0x1184)
            Assert.Equal(new string[] { "4356", "4372", "4404", "4500" }, offsets);
            Assert.Equal(@"2         | 4404      | 52           | 1         | 4496             | 16                      | 32        | 12          | 4368                    | 16                             | 4356         | 4                   | 4528         | 48                  | levels\tag0    |    levels\tag1", rows[3]);
            Assert.Equal(@"3         | 4500      | 20           | 1         | 4528             | 48                      | 16        | 4           | 4496                    | 16                             | 4404         | -76                 | 4544         | 64                  | levels\tag1    |    levels\tag1", rows[4]);

            // tag 1 points back into tag 0, and tag 0 into the gap that a shorter tag 1 leaves before tag 2
            Map backAndGap = OpenMap(0x1104, 1, 0x1190, 0x1184, 1, 0x1110, 0x1114, 1, 0x11D0);
            backAndGap.tagIndexTagSize[1] = 0x40;
            Task<ArrayList> loading = Task.Run(() => backAndGap.TagLoader());
            Assert.True(loading.Wait(10000), "TagLoader never returns");
            Assert.Equal(2, loading.Result.Count);
        }

        [Fact]
        public void PointersOnABoundaryBelongToTheTagBlockOrChunkStartingThere()
        {
            Map map = OpenMap(0x1108, 2, 0x1120, 0x1120, 1, 0x1150, 0x1138, 1, 0x1190, 0x1198, 1, 0x11E0);
            map.MetaScanner();
            map.calculateReflexiveInfo();
            // 0x20 is the first field of the block at 0x20, 0x38 the first field of its second chunk
            Assert.Equal(0x20, map.tagMetaReflexiveNestedParentOffset[1]);
            Assert.Equal(0, map.tagMetaReflexiveNestedOffset[2]);
            // tag 1's pointer at 0x11E0 lands on tag 2's first byte
            ScannedReflexives fromTag1 = (ScannedReflexives)map.TagLoader()[2];
            Assert.Equal(@"levels\tag2", fromTag1.endingTag);
            Assert.Equal(32F, fromTag1.reflexivesChunkSize);
        }
    }
}
