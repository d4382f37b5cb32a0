/*
 * Maps an SMEM game mode to its training API name: gmStandard gives "SMEM", and every other mode
 * gives "CMEM".
 */
namespace ObdaRo
{
    public class SMEM_CMEMTrainNameReturner : TrainApiNameReturner<SMEM_GameMode>
    {
        public string GetTrainAPIName(SMEM_GameMode trainAPIApiNameHint)
        {
            switch (trainAPIApiNameHint)
            {
                case SMEM_GameMode.gmStandard: return "SMEM";
                default: return "CMEM";
            }
        }
    }
}
