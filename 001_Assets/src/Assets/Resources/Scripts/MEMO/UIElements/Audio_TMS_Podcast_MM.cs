// the namespace the MEMO scenes import (audio podcasts of the TMS server); nothing of it is used yet
namespace ObdaRo.Audio_TMS_Podcast_MM
{
}
