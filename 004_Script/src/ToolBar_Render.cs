/*
 * Runs a toolbar button that opens the Render Image menu and shows an icon for the render queue's
 * status. Start publishes the instance as Current, reads RenderManager.Instance, draws once, and
 * subscribes UpdateQueueStatus to the pause, progress and queue-done events. OnDestroy
 * unsubscribes. Whenever the icon group is shown, exactly one of the four status icons is active,
 * and the whole group hides when there is nothing to report.
 */
using UnityEngine;

public class ToolBar_Render : MonoBehaviour
{
	public delegate void VoidDelegate();

	public static ToolBar_Render Current;

	private RenderManager _renderManager;

	public UISprite m_QueueIcon_Completed;

	public UISprite m_QueueIcon_Error;

	public UISprite m_QueueIcon_Idle;

	public UISprite m_QueueIcon_Running;

	public UILabel m_QueueIcon_Running_Label;

	public UIWidget m_QueueIcons;

	public VoidDelegate OnShow;

	private void Start()
	{
		Current = this;
		_renderManager = RenderManager.Instance;
		UpdateQueueStatus();
		_renderManager.onChangeQueuePaused += UpdateQueueStatus;
		_renderManager.onChangeQueueProgress += UpdateQueueStatus;
		_renderManager.onChangeShouldShowQueueDone += UpdateQueueStatus;
	}

	private void OnDestroy()
	{
		if (_renderManager != null)
		{
			_renderManager.onChangeQueuePaused -= UpdateQueueStatus;
			_renderManager.onChangeQueueProgress -= UpdateQueueStatus;
			_renderManager.onChangeShouldShowQueueDone -= UpdateQueueStatus;
		}
	}

	/// <summary>
	/// With no MenuHandler the menu step is skipped, but OnShow still fires.
	/// </summary>
	private void OnClick()
	{
		if (MenuHandler.Current != null)
		{
			MenuHandler.Current.handleMenuSelection("Render Image", null, false);
		}
		if (OnShow != null)
		{
			OnShow();
		}
	}

	/// <summary>
	/// An empty full queue hides the group. When paused, items still to do show Idle. Otherwise, if
	/// finished items should be shown, the Error or Completed icon appears, and if not, the group
	/// hides. When not paused, the Running icon shows the to-do count; for example, three items
	/// waiting give the label "3".
	/// </summary>
	private void UpdateQueueStatus()
	{
		if (_renderManager.RenderQueueFullList().Count == 0)
		{
			m_QueueIcons.gameObject.SetActive(false);
		}
		else if (_renderManager.IsPaused)
		{
			if (_renderManager.IsExistQueueToDo())
			{
				m_QueueIcon_Idle.gameObject.SetActive(true);
				m_QueueIcon_Running.gameObject.SetActive(false);
				m_QueueIcon_Completed.gameObject.SetActive(false);
				m_QueueIcon_Error.gameObject.SetActive(false);
				m_QueueIcons.gameObject.SetActive(true);
			}
			else if (_renderManager.ShouldShowQueueDone)
			{
				bool flag = false;
				// One done item whose status is not Finished is enough to pick the Error icon.
				foreach (RenderQueueItem item in _renderManager.m_renderQueueDone)
				{
					if (item.QueueItemStatus != RenderStatus.Finished)
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					m_QueueIcon_Idle.gameObject.SetActive(false);
					m_QueueIcon_Running.gameObject.SetActive(false);
					m_QueueIcon_Completed.gameObject.SetActive(false);
					m_QueueIcon_Error.gameObject.SetActive(true);
				}
				else
				{
					m_QueueIcon_Idle.gameObject.SetActive(false);
					m_QueueIcon_Running.gameObject.SetActive(false);
					m_QueueIcon_Completed.gameObject.SetActive(true);
					m_QueueIcon_Error.gameObject.SetActive(false);
				}
				m_QueueIcons.gameObject.SetActive(true);
			}
			else
			{
				m_QueueIcons.gameObject.SetActive(false);
			}
		}
		else
		{
			m_QueueIcon_Running_Label.text = _renderManager.m_renderQueueToDo.Count.ToString();
			m_QueueIcon_Idle.gameObject.SetActive(false);
			m_QueueIcon_Running.gameObject.SetActive(true);
			m_QueueIcon_Completed.gameObject.SetActive(false);
			m_QueueIcon_Error.gameObject.SetActive(false);
			m_QueueIcons.gameObject.SetActive(true);
		}
	}
}
