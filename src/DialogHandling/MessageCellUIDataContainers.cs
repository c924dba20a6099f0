/*
 * Supplies a message cell link label. Its text comes from a resource. Clicking it calls the
 * location navigator's Goto with the working context last set through SetUIContext and a null
 * message cell.
 */
using System;
using Siemens.Automation.CommonServices;
using Siemens.Automation.FrameApplication.Goto;
using Siemens.Automation.Basics;

namespace Siemens.Automation.Vci.ViewModel.UI.DialogHandling
{
    internal class MessageCellUIPersistentLogLinkLabelDataContainer : IMessageCellUILinkLabelDataContainer, IDemandUIContext
    {
        private readonly ILocationNavigator m_LocationNavigator;
        private IWorkingContext m_WorkingContext;

        public MessageCellUIPersistentLogLinkLabelDataContainer(ILocationNavigator locationNavigator)
        {
            m_LocationNavigator = locationNavigator;
        }

        MultiLanguageString IMessageCellUILinkLabelDataContainer.MultiLanguageText
        {
            get { return (MultiLanguageString)MultilingualTextFactory.CreateResourceBased("MsgLogFileHyperLinkText", typeof(MessageCellUIPersistentLogLinkLabelDataContainer)); }
        }

        Action IMessageCellUILinkLabelDataContainer.LinkClickedCallback
        {
            // The context field is read when the link is clicked, not when the callback is
            // fetched. Until SetUIContext runs, it is null.
            get { return () => { m_LocationNavigator.Goto(m_WorkingContext, (IMessageCell)null); }; }
        }

        public void SetUIContext(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }
    }
}
