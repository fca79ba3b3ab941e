/*
 * Drives a silo structure's two context panels from its steel generator visuals. In editor mode
 * OnInit builds a hidden collect panel under the silo. In any mode it initialises the generator
 * visuals from the definition and subscribes to their emptied and steel-available events, whose
 * handlers refresh the countdown on the shared context UI and forward to the collect panel.
 * InitStaticContextUI does nothing until OnInit has built that panel. DestroyContextUI undoes both
 * the subscriptions and the panel.
 */
using UnityEngine;

public class StructureSilo : Structure
{
    [SerializeField] private int m_StoredCredits;
    [SerializeField] private SteelGeneratorVisuals m_SteelGeneratorVisuals;

    [SerializeField] private ContextUICollect m_ContextUICollectPrefab;
    private ContextUICollect m_ContextUICollect;


    public SteelGeneratorVisuals SteelGeneratorVisuals { get { return m_SteelGeneratorVisuals; } }

    public int StoredCredits
    {
        get { return m_StoredCredits; }
        set { m_StoredCredits = value; }
    }

    public override void ShowContextUI( UIPanel a_Panel, EContextUIMode a_Mode, BaseEditorHudScreen.EBaseMode a_BaseEditorMode )
    {
        if ( m_ContextUI != null )
        {
            // The second label shows the definition's capacity rather than an attack value, and a
            // countdown to the generator being full is set before the panel is shown.
            m_ContextUI.SetLabels( Definition.m_Level, Definition.m_Capacity, UIDefenseValue, true );
            m_ContextUI.SetCountDownSeconds( m_SteelGeneratorVisuals.SecondsUntilGeneratorFull() );
            m_ContextUI.Show( a_Panel, this, a_BaseEditorMode );
        }
    }

    protected override void OnInit( StructurePlacement a_StructurePlacement, PlayerBase.EUsage a_Usage )
    {
        if ( a_Usage == PlayerBase.EUsage.EditorMode && m_ContextUICollectPrefab != null )
        {
            m_ContextUICollect = ( ContextUICollect )GameObject.Instantiate( m_ContextUICollectPrefab );
            // Parenting the panel to the silo keeps it positioned with the structure until
            // DestroyContextUI destroys it explicitly.
            m_ContextUICollect.transform.parent = transform;
            m_ContextUICollect.Hide();
        }

        if ( m_SteelGeneratorVisuals != null )
        {
            m_SteelGeneratorVisuals.Init( Definition );
            m_SteelGeneratorVisuals.GeneratorEmptied += OnGeneratorEmptied;
            m_SteelGeneratorVisuals.SteelAvailable += OnSteelAvailable;
        }
    }

    public void InitStaticContextUI( UIPanel a_Panel )
    {
        if ( m_ContextUICollect != null )
        {
            m_ContextUICollect.Init( a_Panel, this, true );
            m_ContextUICollect.Show();
        }
    }

    private void OnGeneratorEmptied( int a_SteelCollected )
    {
        if ( m_ContextUI != null )
        {
            m_ContextUI.SetCountDownSeconds( m_SteelGeneratorVisuals.SecondsUntilGeneratorFull() );
        }

        if ( m_ContextUICollect != null )
        {
            m_ContextUICollect.OnFoundryEmptied( a_SteelCollected );
        }
    }

    private void OnSteelAvailable()
    {
        if ( m_ContextUICollect != null )
        {
            m_ContextUICollect.OnSteelAvailable();
        }
    }

    protected override void DestroyContextUI()
    {
        base.DestroyContextUI();

        if ( m_SteelGeneratorVisuals != null )
        {
            m_SteelGeneratorVisuals.GeneratorEmptied -= OnGeneratorEmptied;
            m_SteelGeneratorVisuals.SteelAvailable -= OnSteelAvailable;
        }

        if ( m_ContextUICollect != null )
        {
            GameObject.Destroy( m_ContextUICollect.CachedGameObject );
            m_ContextUICollect = null;
        }
    }
}
