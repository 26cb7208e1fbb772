Vue.createApp({
    setup() {
        const mainGridRef = Vue.ref(null);
        const mainModalRef = Vue.ref(null);
        const changePasswordModalRef = Vue.ref(null);
        const changeRoleModalRef = Vue.ref(null);
        const secondaryGridRef = Vue.ref(null);
        let passwordModal, roleModal, roleGrid;

        const { state, handler } = useListPage({
            url: '/api/users',
            title: 'User',
            blank: { id: '', firstName: '', lastName: '', email: '', emailConfirmed: false, isBlocked: false, isDeleted: false, password: '', confirmPassword: '' },
            columns: [
                { title: 'First Name', field: 'firstName' },
                { title: 'Last Name', field: 'lastName' },
                { title: 'Email', field: 'email' },
                { title: 'Email Confirmed', field: 'emailConfirmed', formatter: 'tickCross' },
                { title: 'Is Blocked', field: 'isBlocked', formatter: 'tickCross' },
                { title: 'Is Deleted', field: 'isDeleted', formatter: 'tickCross' }
            ],
            gridRef: mainGridRef,
            modalRef: mainModalRef,
            buttons: {
                'Change Password': selected(user => {
                    Object.assign(state, { userId: user.id, newPassword: '', errors: {}, changePasswordTitle: `Change Password: ${user.email}` });
                    passwordModal.show();
                }),
                'Change Role': selected(user => {
                    Object.assign(state, { userId: user.id, changeRoleTitle: `Change Role: ${user.email}` });
                    roleGrid.setData(`/api/users/${user.id}/roles`);
                    roleModal.show();
                })
            },
            extra: { userId: '', newPassword: '', changePasswordTitle: '', changeRoleTitle: '', isChangePasswordSubmitting: false }
        });

        handler.handleChangePassword = async () => {
            state.isChangePasswordSubmitting = true;
            state.errors = {};
            const done = await callApi(`/api/users/${state.userId}/password`, 'PUT', { newPassword: state.newPassword }, state.errors);
            state.isChangePasswordSubmitting = false;
            if (done) passwordModal.hide();
        };

        // Ticking or unticking a role gives it to the user, or takes it away, at once.
        const toggleRole = async (e, cell) => {
            const granted = !cell.getValue();
            const url = `/api/users/${state.userId}/roles/${cell.getRow().getData().name}`;
            if (await callApi(url, granted ? 'POST' : 'DELETE')) cell.setValue(granted);
        };

        Vue.onMounted(() => {
            passwordModal = new bootstrap.Modal(changePasswordModalRef.value);
            roleModal = new bootstrap.Modal(changeRoleModalRef.value);
            roleGrid = new Tabulator(secondaryGridRef.value, {
                layout: 'fitColumns',
                columns: [
                    { title: 'Role', field: 'name' },
                    { title: 'Granted', field: 'selected', formatter: 'tickCross', hozAlign: 'center', cellClick: toggleRole }
                ]
            });
        });

        return { mainGridRef, mainModalRef, changePasswordModalRef, changeRoleModalRef, secondaryGridRef, state, handler };
    }
}).mount('#app');
