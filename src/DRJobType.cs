using System;

namespace DRAVEVIO.PCM.DRCON
{
	/// <summary>
	/// Enum containing job types: ManualTrig, ClearLeds, DeleteRecordings, DeleteRecordingsNext, UploadRecordings, UploadRecordingNext
	/// </summary>
	enum DRJobType
	{
		ManualTrig	= 0,
		ClearLeds	= 1,
		DeleteRecordings = 2,
		DeleteRecordingsNext = 3,
		UploadRecordings = 4,
		UploadRecordingNext = 5
	}
}
