/*
 * Stores question/answer pairs with their embedding vectors in one SQLite table keyed by prompt,
 * and finds the stored answers closest to a new vector. Every method opens its own connection from
 * DatabasePath, so calls share no connection state. The constructor creates the folder and table
 * before any other call runs. Vectors are written as raw float bytes and turned back into floats
 * for cosine similarity. Errors are swallowed and reported as false, zero or null; only
 * ReadEmbeddingsFromSQLite lets them propagate.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace AIService.Embedding
{
	/// <summary>
	/// SQLite向量数据库
	/// </summary>
	public class SQLiteVectorData : BaseVectorData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aDatabasePath">数据文件路径</param>
		/// <param name="aSimilarityThreshold">相似度阈值</param>
		public SQLiteVectorData(string aDatabasePath, double aSimilarityThreshold = 0.5) : base(aDatabasePath, aSimilarityThreshold)
		{
			// The folder must exist before SQLite can create the database file inside it; a plain
			// file name has no folder part and stays in the current folder.
			string directoryPath = Path.GetDirectoryName(aDatabasePath);
			if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
			}
			// Creating the table here lets every later query assume the embeddings table exists.
			EnsureDatabaseTableExists();
		}

		/// <summary>
		/// 检查提示和响应是否存在。
		/// </summary>
		/// <param name="aPrompt"></param>
		/// <param name="aCompletion"></param>
		/// <returns></returns>
		public override bool IsPromptAndCompletionExists(string aPrompt, string aCompletion)
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					using (var command = new SQLiteCommand("SELECT COUNT(*) FROM embeddings WHERE prompt = @prompt AND completion = @completion", connection))
					{
						// Parameters keep the prompt and completion text out of the SQL string, so
						// quotes inside them are matched literally.
						command.Parameters.AddWithValue("@prompt", aPrompt);
						command.Parameters.AddWithValue("@completion", aCompletion);
						// COUNT(*) comes back as a 64-bit integer, and Convert.ToInt32 narrows it
						// for the comparison.
						return Convert.ToInt32(command.ExecuteScalar()) > 0;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// 检查提示是否存在。
		/// </summary>
		/// <param name="aPrompt"></param>
		/// <returns></returns>
		public override bool IsPromptExists(string aPrompt)
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					using (var command = new SQLiteCommand("SELECT COUNT(*) FROM embeddings WHERE prompt = @prompt", connection))
					{
						command.Parameters.AddWithValue("@prompt", aPrompt);
						return Convert.ToInt32(command.ExecuteScalar()) > 0;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// 单行新增/替换数据
		/// </summary>
		/// <param name="aPrompt">提问内容</param>
		/// <param name="aCompletion">回答内容</param>
		/// <param name="aEmbedding">向量数值</param>
		/// <returns></returns>
		public override bool AddSingleRow(string aPrompt, string aCompletion, float[] aEmbedding)
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					var vectorBytes = ConvertFloatArrayToByteArray(aEmbedding);
					// IsPromptExists opens a second connection for its check. Because prompt is
					// the primary key, at most one row can match, so the update below rewrites
					// exactly that row.
					if (!IsPromptExists(aPrompt))
					{
						// 如果 promt 不存在，则新增数据
						using (var command = new SQLiteCommand("INSERT INTO embeddings (prompt, completion, embedding) VALUES (@prompt, @completion, @embedding)", connection))
						{
							command.Parameters.AddWithValue("@prompt", aPrompt);
							command.Parameters.AddWithValue("@completion", aCompletion);
							// The vector is stored at 4 bytes per float, so 3 floats become a
							// 12-byte BLOB.
							command.Parameters.AddWithValue("@embedding", vectorBytes); // 将浮点数数组转换为字节数组

							command.ExecuteNonQuery();
						}
					}
					else
					{
						// promt 已存在，则替换数据
						using (var command = new SQLiteCommand("UPDATE embeddings SET completion = @completion, embedding = @embedding WHERE prompt = @prompt", connection))
						{
							command.Parameters.AddWithValue("@completion", aCompletion);
							command.Parameters.AddWithValue("@embedding", vectorBytes); // 将浮点数数组转换为字节数组
							command.Parameters.AddWithValue("@prompt", aPrompt);
							command.ExecuteNonQuery();
						}
					}
					// True only says that a statement ran; it does not tell whether it inserted or
					// updated.
					return true;
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// 检查或创建embeddings表
		/// </summary>
		public void EnsureDatabaseTableExists()
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					// Making prompt the primary key rules out duplicate prompts, and IF NOT EXISTS
					// keeps existing rows when this runs again.
					using (var command = new SQLiteCommand(@"
                CREATE TABLE IF NOT EXISTS embeddings (
                    prompt TEXT PRIMARY KEY,
                    completion TEXT,
                    embedding BLOB
                )", connection))
					{
						command.ExecuteNonQuery();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// 获取数据行数
		/// </summary>
		/// <returns></returns>
		public override int GetRowCount()
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					using (var command = new SQLiteCommand("SELECT COUNT(*) FROM embeddings", connection))
					{
						return Convert.ToInt32(command.ExecuteScalar());
					}
				}
			}
			catch { }
			return 0;
		}

		/// <summary>
		/// 清空整个数据库
		/// </summary>
		public override bool DeleteAllRows()
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					// Rows are removed but the table stays, so later inserts need no recreation.
					using (var command = new SQLiteCommand("DELETE FROM embeddings", connection))
					{
						command.ExecuteNonQuery();
						return true;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// 根据提问内容删除数据行
		/// </summary>
		/// <param name="aPrompt"></param>
		/// <returns></returns>
		public override bool DeleteRowByPrompt(string aPrompt)
		{
			try
			{
				using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
				{
					connection.Open();
					using (var command = new SQLiteCommand("DELETE FROM embeddings WHERE prompt = @prompt", connection))
					{
						command.Parameters.AddWithValue("@prompt", aPrompt);
						int affectedRows = command.ExecuteNonQuery();
						// Returns false when no row had that prompt, as well as on error.
						return affectedRows > 0;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// 搜索最相似的数据
		/// </summary>
		/// <param name="aEmbedding">数值</param>
		/// <param name="aTopN">搜索数量</param>
		/// <returns></returns>
		public override List<SearchResult> Search(float[] aEmbedding, int aTopN)
		{
			try
			{
				// The query vector is turned into bytes so it can go through the same byte-based
				// similarity routine as the stored rows.
				var vectorBytes = ConvertFloatArrayToByteArray(aEmbedding);

				// Every stored row is loaded into memory and scored, so the work grows with the
				// size of the table.
				var embeddings = ReadEmbeddingsFromSQLite();
				var similarities = new List<Tuple<Embedding, double>>();

				foreach (var embedding in embeddings)
				{
					var similarity = CalculateCosineSimilarity(vectorBytes, embedding.Vector);
					similarities.Add(new Tuple<Embedding, double>(embedding, similarity));
				}

				// Results are sorted highest first and Take keeps at most aTopN. For example,
				// scores 0.9, 0.4 and 0.7 with aTopN of 2 keep 0.9 and 0.7. An aTopN of zero or
				// less gives an empty list.
				var topResults = similarities.OrderByDescending(t => t.Item2).Take(aTopN).ToList();

				var searchResults = new List<SearchResult> { };
				foreach (var result in topResults)
				{
					// 如果已经添加了aTopN个结果，就不再添加
					if (searchResults.Count >= aTopN)
						break;

					// 检查是否已经添加了相同Prompt的结果
					if (!searchResults.Any(r => r.Prompt == result.Item1.Prompt))
					{
						searchResults.Add(new SearchResult
						{
							Prompt = result.Item1.Prompt,
							Completion = result.Item1.Completion,
							Similarity = Math.Round(result.Item2, 2)
						});
					}
				}
				return searchResults;
			}
			catch { }
			return default;
		}

		/// <summary>
		/// 从数据库中读取向量数据
		/// </summary>
		/// <returns></returns>
		public List<Embedding> ReadEmbeddingsFromSQLite()
		{
			var embeddings = new List<Embedding>();

			using (var connection = new SQLiteConnection($"Data Source={DatabasePath};Version=3;"))
			{
				connection.Open();
				using (var command = new SQLiteCommand("SELECT * FROM embeddings", connection))
				{
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// A NULL completion reads as DBNull, whose ToString gives an empty
							// string. The vector stays in byte form until it is scored.
							var embedding = new Embedding
							{
								Prompt = reader["prompt"].ToString(),
								Completion = reader["completion"].ToString(),
								Vector = (byte[])reader["embedding"]
							};

							embeddings.Add(embedding);
						}

						return embeddings;
					}
				}
			}
		}

		/// <summary>
		/// 计算余弦相似度
		/// </summary>
		/// <param name="vectorA"></param>
		/// <param name="vectorB"></param>
		/// <returns></returns>
		private double CalculateCosineSimilarity(byte[] vectorA, byte[] vectorB)
		{
			var arrayA = ConvertByteArrayToFloatArray(vectorA);
			var arrayB = ConvertByteArrayToFloatArray(vectorB);

			double dotProduct = 0.0;
			double normA = 0.0;
			double normB = 0.0;

			// The loop runs over A's length, so B must hold at least as many floats. Both vectors
			// need to come from the same embedding size.
			for (int i = 0; i < arrayA.Length; i++)
			{
				dotProduct += arrayA[i] * arrayB[i];
				normA += arrayA[i] * arrayA[i];
				normB += arrayB[i] * arrayB[i];
			}

			// Example: A=(1,0) and B=(1,1) give a dot product of 1, norms of 1 and √2, and a
			// result of about 0.707. A zero vector makes both the numerator and the denominator 0,
			// so the result is NaN.
			return dotProduct / (Math.Sqrt(normA) * Math.Sqrt(normB));
		}

		private byte[] ConvertFloatArrayToByteArray(float[] floats)
		{
			// BlockCopy counts in bytes and copies the floats in the machine's byte order, so 3
			// floats fill 12 bytes.
			var bytes = new byte[floats.Length * sizeof(float)];
			Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		private float[] ConvertByteArrayToFloatArray(byte[] bytes)
		{
			// This reverses the conversion above: 12 bytes give back 3 floats, read in the same
			// byte order in which they were written.
			var floats = new float[bytes.Length / sizeof(float)];
			Buffer.BlockCopy(bytes, 0, floats, 0, bytes.Length);
			return floats;
		}
	}
}
