/*
 * Defines the contract for a local store of question/answer pairs and their vectors, along with
 * the message shapes it passes around. Message carries a prompt and its completion. Embedding adds
 * the stored vector as raw bytes, and SearchResult adds a similarity score. A subclass receives
 * the database path and threshold through the constructor and implements the storage and search
 * operations.
 */
using System.Collections.Generic;

namespace AIService.Embedding
{
    public abstract class BaseVectorData
    {
        /// <summary>
        /// Path to the database
        /// </summary>
        public string DatabasePath { get; set; }
        /// <summary>
        /// Similarity threshold
        /// </summary>
        public double SimilarityThreshold { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aDatabasePath"></param>
        public BaseVectorData(string aDatabasePath, double aSimilarityThreshold)
        {
            DatabasePath = aDatabasePath;

            SimilarityThreshold = aSimilarityThreshold;
        }

        /// <summary>
        /// Implementations return up to aTopN stored rows ranked by how similar their vectors are
        /// to aEmbedding.
        /// </summary>
        public abstract List<SearchResult> Search(float[] aEmbedding, int aTopN);

        public abstract bool IsPromptExists(string aPrompt);

        public abstract bool IsPromptAndCompletionExists(string aPrompt, string aCompletion);

        /// <summary>
        /// In the SQLite store, an existing prompt has its completion and vector replaced instead
        /// of gaining a second row.
        /// </summary>
        public abstract bool AddSingleRow(string aPrompt, string aCompletion, float[] aEmbedding);

        public abstract int GetRowCount();

        public abstract bool DeleteAllRows();

        public abstract bool DeleteRowByPrompt(string aPrompt);
    }

    public class Message
    {
        /// <summary>
        /// 提问内容
        /// </summary>
        public string Prompt { get; set; }
        /// <summary>
        /// 回答内容
        /// </summary>
        public string Completion { get; set; }
    }

    public class AddEmbedding : Message
    {
        /// <summary>
        /// 如果 promt 存在是否合并
        /// </summary>
        public bool Combine { get; set; }
    }

    public class Embedding : Message
    {
        /// <summary>
        /// 嵌入向量
        /// </summary>
        public byte[] Vector { get; set; }
    }

    public class SearchResult : Message
    {
        /// <summary>
        /// 相似度
        /// </summary>
        public double Similarity { get; set; }
    }

}
