/*
 * Holds the result of one speech request: the error code, playback info, and the paths of the
 * index, audio and text files. IndexFileOffSet, 0 by default, is subtracted from every start
 * position read from the index file.
 */
using Shared;

namespace ReaderWin.Nuance;

public class NuanceSpeakResponse {
	public NuanceSpeakResponse() {
		this.IndexFileOffSet = 0;
	}

	public NuanceSpeakResponse(int indexFileOffSet) {
		this.IndexFileOffSet = indexFileOffSet;
	}

	public ErrorTypes Error { get; set; }

	public SpeakInfo SpeakInfo { get; set; }

	public string IndexFile { get; set; }

	public int IndexFileOffSet { get; set; }

	public string AudioFile { get; set; }

	public string TextFile { get; set; }
}
