using System;
using NAudio.Wave;

namespace AudioReader
{
	public enum AudioType
	{
		Unknown,
		AIFF,
		WAV
	}

	public class AudioDataFactory
	{
		public AudioData NewAudioData(AudioType type, string filename)
		{
			if (type == AudioType.Unknown)
			{
				throw new NotSupportedException(filename + " is not an AIFF or WAV file name.");
			}
			return new AudioData(type, filename);
		}
	}

	/// <summary>
	/// An AIFF or WAV file, read through NAudio: reading mixes every channel to one, writing makes
	/// mono 44100 Hz 16-bit PCM.
	/// </summary>
	public class AudioData
	{
		protected AudioType type;
		protected string filename;
		protected System.IO.Stream writer;

		public AudioData(AudioType type, string filename)
		{
			this.type = type;
			this.filename = filename;
		}

		protected WaveStream OpenReader()
		{
			if (type == AudioType.AIFF)
			{
				return new AiffFileReader(filename);
			}
			return new WaveFileReader(filename);
		}

		/// <summary>
		/// The number of sample frames in the file.
		/// </summary>
		public int GetLength()
		{
			using (WaveStream reader = OpenReader())
			{
				return (int)(reader.Length / reader.WaveFormat.BlockAlign);
			}
		}

		/// <summary>
		/// Reads up to count frames from the start of the file into data from index offset, each
		/// the mean of its channels, and returns how many were read.
		/// </summary>
		public int Read(float[] data, int count, int offset)
		{
			using (WaveStream reader = OpenReader())
			{
				ISampleProvider samples = reader.ToSampleProvider();
				int channels = reader.WaveFormat.Channels;
				float[] buffer = new float[channels * 4096];
				int read = 0, got;
				while (read < count && (got = samples.Read(buffer, 0, Math.Min(buffer.Length, (count - read) * channels))) > 0)
				{
					for (int i = 0; i + channels <= got; i += channels)
					{
						float sum = 0.0f;
						for (int c = 0; c < channels; c++)
						{
							sum += buffer[i + c];
						}
						data[offset + read++] = sum / channels;
					}
				}
				return read;
			}
		}

		public void WriteHeader()
		{
			WaveFormat format = new WaveFormat(44100, 16, 1);
			if (type == AudioType.AIFF)
			{
				writer = new AiffFileWriter(filename, format);
			}
			else
			{
				writer = new WaveFileWriter(filename, format);
			}
		}

		/// <summary>
		/// Writes count samples, clipped to -1..1, after WriteHeader, and closes the file.
		/// </summary>
		public void Write(float[] data, int count)
		{
			short[] pcm = new short[count];
			for (int i = 0; i < count; i++)
			{
				pcm[i] = (short)(Math.Max(-1.0f, Math.Min(1.0f, data[i])) * short.MaxValue);
			}
			if (writer is AiffFileWriter)
			{
				((AiffFileWriter)writer).WriteSamples(pcm, 0, count);
			}
			else
			{
				((WaveFileWriter)writer).WriteSamples(pcm, 0, count);
			}
			writer.Dispose();
		}
	}
}
