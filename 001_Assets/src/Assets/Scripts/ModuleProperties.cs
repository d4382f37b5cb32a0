/*
 * Derives a training module's plan visibility, pack and cognitive domains from its enum value
 * alone. Values below Unknown count as real modules shown in the therapy plan; among them, those
 * from VISC on belong to the NeuroVitalis pack and the rest to Evnorio. The switch sets the domain
 * flags, and a module it does not list has none.
 */
using static GlobalConst;

// Pack and cognitive domains of a training module (module filter and therapy plan).
public class ModuleProperties
{
    public readonly HA_TrainModule module;
    public readonly bool showInTherapyPlan;
    public readonly bool isEvnorio;
    public readonly bool isNeuroVitalis;
    public readonly bool isAttention;
    public readonly bool isMemory;
    public readonly bool isWorkingMemory;
    public readonly bool isLanguage;
    public readonly bool isADL;

    public ModuleProperties(HA_TrainModule module)
    {
        this.module = module;
        // Relies on the enum order: every value before Unknown is a real module.
        bool real = module < HA_TrainModule.Unknown;
        showInTherapyPlan = real;
        isNeuroVitalis = real && module >= HA_TrainModule.VISC;
        isEvnorio = real && !isNeuroVitalis;
        // A module can have two domains: MEMO is both memory and ADL, and VIPL and VISA are both
        // working memory and ADL.
        switch (module)
        {
            case HA_TrainModule.ATFO: case HA_TrainModule.EYEW: case HA_TrainModule.VISE: case HA_TrainModule.ALER: case HA_TrainModule.VIAT:
                isAttention = true; break;
            case HA_TrainModule.SMEM: case HA_TrainModule.CMEM: case HA_TrainModule.LERN: case HA_TrainModule.VIME:
                isMemory = true; break;
            case HA_TrainModule.MEMO:
                isMemory = true; isADL = true; break;
            case HA_TrainModule.TIME:
                isADL = true; break;
            case HA_TrainModule.APH0: case HA_TrainModule.APH1: case HA_TrainModule.APH2: case HA_TrainModule.APH3: case HA_TrainModule.VISP:
                isLanguage = true; break;
            case HA_TrainModule.VIPL: case HA_TrainModule.VISA:
                isWorkingMemory = true; isADL = true; break;
            case HA_TrainModule.VIW0: case HA_TrainModule.VIW1: case HA_TrainModule.VIW2: case HA_TrainModule.VIW3: case HA_TrainModule.VIW4:
                isWorkingMemory = true; break;
        }
    }
}
